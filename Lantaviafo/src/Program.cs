using System;
using System.Linq;
using Lantavia.fo.Tablas;
using Castle.ActiveRecord;

namespace Lantavia.fo
{
    static class Program
    {
        /// <summary>
        /// Punto de entrada principal para la aplicación.
        /// </summary>
        [STAThread]
        static void Main()
        {

            // Constructing the singleton comes before any ActiveRecord query here, so it is
            // assumed to set up data access.
            LANTAVIASingleton o = new LANTAVIASingleton();

            Console.WriteLine("\n Desglose");
            desglose[] deglosess = ActiveRecordBase <desglose>.FindAll();
            foreach (desglose des in deglosess)
                Console.WriteLine("{0} {1}", des.ID.idGrupo, des.ID.idArticulo);

            Console.WriteLine("\n Camareros:");
            camareros[] total = ActiveRecordBase<camareros>.FindAll();
            foreach (camareros c in total)
                Console.WriteLine("{0} {1}", c.idCamarero, c.Descripcion);

            Console.WriteLine("\n Grupos:");
            grupos[] total2 = ActiveRecordBase<grupos>.FindAll();
            foreach (grupos c in total2)
                Console.WriteLine("{0} {1}", c.idGrupo, c.Descripcion);

            Console.WriteLine("\n Articulos del grupo 0");
            // Lists the generic articles of group 0, even though the variable name refers to group
            // 12.
            var articulos_grupo12 = articulo_generico.FindByGrupo(0);
            foreach (articulo_generico c in articulos_grupo12)
                Console.WriteLine("{0} {1}", c.idArticuloGenerico, c.Descripcion);

            Console.WriteLine("\n Camarero 12:");
            // The query filters on idCamarero 1, although the heading above says waiter 12.
            var camaterosMySQL = AccesoDatos.Query<Tablas.camareros>("select * from camareros where idCamarero = 1");
            foreach (Tablas.camareros c in camaterosMySQL)
                Console.WriteLine("{0} {1}", c.idCamarero, c.Descripcion);

            // Waits for a key so the console window stays open while the listing is read.
            Console.WriteLine("Pulsa tecla");
            Console.ReadKey();
        }



    }
}
