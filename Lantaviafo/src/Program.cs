/*
 * Console entry point that builds the LANTAVIASingleton and then prints rows from several
 * ActiveRecord-mapped tables and from one raw SQL query, waiting for a key before exiting.
 */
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

            // The instance is not stored; it is only created before the first ActiveRecord call.
            new LANTAVIASingleton();

            Console.WriteLine("\n Desglose");
            // desglose has a composite ID, so both of its parts, group and article, are printed.
            desglose[] desgloses = ActiveRecordBase <desglose>.FindAll();
            foreach (desglose des in desgloses)
                Console.WriteLine("{0} {1}", des.ID.idGrupo, des.ID.idArticulo);

            Console.WriteLine("\n Camareros:");
            camareros[] listaCamareros = ActiveRecordBase<camareros>.FindAll();
            foreach (camareros c in listaCamareros)
                Console.WriteLine("{0} {1}", c.idCamarero, c.Descripcion);

            Console.WriteLine("\n Grupos:");
            grupos[] listaGrupos = ActiveRecordBase<grupos>.FindAll();
            foreach (grupos g in listaGrupos)
                Console.WriteLine("{0} {1}", g.idGrupo, g.Descripcion);

            Console.WriteLine("\n Articulos del grupo 0");
            // Filters articles by group id 0 through the class's own finder rather than FindAll.
            var articulosGrupo0 = articulo_generico.FindByGrupo(0);
            foreach (articulo_generico c in articulosGrupo0)
                Console.WriteLine("{0} {1}", c.idArticuloGenerico, c.Descripcion);

            Console.WriteLine("\n Camarero 12:");
            // Maps the rows of a hand-written SQL query onto camareros objects through
            // AccesoDatos.
            var camarerosSQL = AccesoDatos.Query<Tablas.camareros>("select * from camareros where idCamarero = 1");
            foreach (Tablas.camareros c in camarerosSQL)
                Console.WriteLine("{0} {1}", c.idCamarero, c.Descripcion);

            Console.WriteLine("Pulsa tecla");
            // Keeps the console window open until a key is pressed.
            Console.ReadKey();
        }



    }
}
