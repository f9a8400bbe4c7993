/*
 * Maps the maesub table, keyed by empresa and codigo through the nested maesubPk class, and adds
 * two lazily loaded lists for that codigo. Each list is queried on its first read and then kept in
 * a field. ID must therefore be set before either list is read, and later changes to ID or to the
 * data do not refresh a list that is already loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    [ActiveRecord("maesub")]
    public class maesub : ActiveRecordBase<maesub>
    {
        string _obligatorio_modificador;
        /// <summary>
        /// Filled on the first read of Modificadores and never cleared in this class.
        /// </summary>
        IList<Modificador> _modificadores;
        IList<articulo_generico> _articulos_a_la_venta;
        
        // Clave primaria compuesta
        [CompositeKey]
        public maesubPk ID { get; set; }
            
        [Property]
        public string obligatorio_modificador
        {
            get { return _obligatorio_modificador; }
            set { _obligatorio_modificador = value; }
        }

        public IList<Modificador> Modificadores
        {
            get
            {
                // If GetModificadoresSubfamilia returns null, the field stays null, so the next
                // read queries again.
                if (_modificadores == null)
                   _modificadores = Modificador.GetModificadoresSubfamilia(ID.codigo);
                return _modificadores; 
            }
        }
        //ArticulosALaVentaSinModificadores
        public IList<articulo_generico> ArticulosALaVentaSinModificadores
        {
            get
            {
                //Busca los artículos a la venta que no tienen modificadores
                if (_articulos_a_la_venta == null)
                {

                    // Keeps the articles of this subfamily whose Tipo_Articulo is not 'C' and that
                    // appear in desglose. It then drops any article that has a modificador row
                    // whose TextoLibre is not 'S' (NULL counts as 'N') and whose Descripcion is
                    // non-empty.
                    string sWhere =
                        "Subfamilia="+ID.codigo.ToString()+" and Tipo_Articulo != 'C' and idArticuloGenerico in "+
                        "(select d.idArticulo   "+
                        
                        "from desglose d) and idArticuloGenerico not in "+
                        
                        "    (select idArticulo   "+
                        "     from modificador   "+
                        "     where isnull(TextoLibre,'N')!='S'  and Descripcion!=''"+
                        "     group by idArticulo) ";
                    _articulos_a_la_venta = articulo_generico.GetArticulosWhere(sWhere);
                }
                return _articulos_a_la_venta;
            }
        }


        




        /// <summary>
        /// Clase para una Clase primaria compuesta y su implementación de métodos necesarios
        /// </summary>
        [Serializable]
        public class maesubPk
        {
            [KeyProperty]
            public int empresa { get; set; }
            [KeyProperty]
            public int codigo { get; set; }
            public override string ToString()
            {
                // For example, empresa 1 and codigo 20 give "1:20".
                string[] Keys = { empresa.ToString(), codigo.ToString() };
                return string.Join(":", Keys);
            }
            public override bool Equals(object obj)
            {
                //Check for null and compare run-time types.
                if ((obj == null) || !this.GetType().Equals(obj.GetType()))
                {
                    return false;
                }
                else
                {
                    maesubPk ee = (maesubPk)obj;
                    return
                        (empresa == ee.empresa) &&
                        (codigo == ee.codigo);
                }
            }
            public override int GetHashCode()
            {
                // For example, 1 ^ 20 = 21. Equal keys always get equal hashes, as Equals
                // requires.
                return empresa.GetHashCode() ^ codigo.GetHashCode();
            }
        }

    }

}
