/*
 * Runs the client end to end against an application server. It connects to the server and port
 * given in the first two arguments and logs in with the third and fourth. Only when the login code
 * is zero does it call each KNmGaCon operation once, in a fixed order, printing each result
 * through Texto.
 */
using System;

namespace KNmGaConBD.Example
{
    // Hace la parte del programa cliente Delphi: argumentos servidor, puerto, usuario y clave.
    public static class Program
    {
        /// <summary>
        /// Formats a result for printing: a byte array as dash-separated hex pairs ({ 1, 2, 3 }
        /// gives 01-02-03), an object array as { a, b }, and anything else through
        /// Convert.ToString, which gives an empty string for null.
        /// </summary>
        static string Texto(object valor)
        {
            if (valor is byte[])
            {
                return BitConverter.ToString((byte[])valor);
            }
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{ " + string.Join(", ", arreglo) + " }";
        }

        public static void Main(string[] args)
        {
            KNmGaCon con = new KNmGaCon();
            con.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            int ret = con.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + ret + " " + Texto(datos) + " " + error);
            // The remaining calls run only after a login that returned 0; after a failed login the
            // program goes straight to Dispose.
            if (ret == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + con.BuscarFechaServidor());
                ret = con.Generic(new object[] { "KNmEmple", "01" }, out datos);
                Console.WriteLine("Generic: " + ret + " " + Texto(datos));
                // The company is set on the session before the query, so EjecutarSQL runs with
                // company 01.
                con.AsignaEmpresa(new object[] { "01" });
                ret = con.EjecutarSQL(new object[] { "SELECT * FROM bi_emple" }, out datos, out error);
                Console.WriteLine("EjecutarSQL: " + ret + " " + Texto(datos) + " " + error);
                con.BuscarPathProgramaArreglo(new object[] { "KNmEmple", "KNmNomin" }, "/e01", "A", args[2], out datos);
                Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(datos));
                con.ActualizarSalidas("KNmEmple");
                Console.WriteLine("ActualizarSalidas: KNmEmple");
                Console.WriteLine("GenerarRMT: " + con.GenerarRMT(new object[] { "RMT01", "RMT02" }));

                int cuenta;
                // dueno and parametros are passed by ref to each MIDAS call, so whatever one call
                // leaves in them is what the next call receives; for example, the owner data set
                // by AS_GetRecords reaches AS_GetParams.
                object dueno = "";
                object parametros = "";
                Console.WriteLine("AS_ApplyUpdates: " + Texto(con.AS_ApplyUpdates("dspEmple", new byte[] { 1, 2, 3 }, -1, out cuenta, ref dueno)) + " errores " + cuenta);
                Console.WriteLine("AS_GetRecords: " + Texto(con.AS_GetRecords("dspEmple", -1, out cuenta, 0, "SELECT * FROM bi_emple", ref parametros, ref dueno)) + " registros " + cuenta);
                Console.WriteLine("AS_GetProviderNames: " + Texto(con.AS_GetProviderNames()));
                con.AS_Execute("dspNomin", "UPDATE bi_nomin SET estado = 'A'", ref parametros, ref dueno);
                Console.WriteLine("AS_Execute: " + Texto(con.AS_GetRecords("dspNomin", -1, out cuenta, 0, null, ref parametros, ref dueno)));
                Console.WriteLine("AS_GetParams: " + Texto(con.AS_GetParams("dspEmple", ref dueno)));
                Console.WriteLine("AS_RowRequest: " + Texto(con.AS_RowRequest("dspEmple", "fila", 1, ref dueno)));
                Console.WriteLine("AS_DataRequest: " + Texto(con.AS_DataRequest("dspEmple", new object[] { "dato" })));
            }
            con.Dispose();
        }
    }
}
