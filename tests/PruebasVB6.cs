using Lantavia.fo;
using Xunit;

namespace Tests
{
    public class PruebasVB6
    {
        [Fact]
        public void EjecutaInstruccionDotNET_solo_conoce_Prueba()
        {
            var vb6 = new VB6();
            DiccionarioNET resultado = null;
            Assert.True(vb6.EjecutaInstruccionDotNET("Prueba", new DiccionarioNET(), ref resultado));
            Assert.NotNull(resultado);
            Assert.False(vb6.EjecutaInstruccionDotNET("Otra", new DiccionarioNET(), ref resultado));
        }
    }
}
