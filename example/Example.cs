// Does the Delphi client's part: logs in to the app server, sends two rows, reads them back.
using KPnParmeBD;
using System;

namespace Example
{
    static class Example
    {
        static int Main(string[] args)
        {
            KPnParme server = new KPnParme();
            // args[0] is the host, args[1] the port and args[2] the user name given to
            // ProgramLogin.
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // A nonzero code means the login was refused, and error then holds the server's
            // reason.
            if (server.ProgramLogin(new object[] { args[2] }, out dataOut, out error) != 0)
            {
                Console.WriteLine("Login refused: " + error);
                return 1;
            }
            // The cast assumes the server answers with an object array whose first element names
            // the user.
            Console.WriteLine("Logged in as " + ((object[])dataOut)[0]);

            int errorCount;
            object ownerData = null;
            object delta = new object[] { new object[] { 1, "Ana", "Bogota" }, new object[] { 2, "Luis", "Cali" } };
            // MaxErrors is 0; errorCount reports how many delta items the server refused, and the
            // returned value is not read here.
            server.AS_ApplyUpdates("Empleados", delta, 0, out errorCount, ref ownerData);
            Console.WriteLine("Rows sent: 2, errors: " + errorCount);

            int recsOut;
            object parameters = DBNull.Value;
            // Count -1 asks for every row, and DBNull.Value stands for no parameters.
            object rows = server.AS_GetRecords("Empleados", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Console.WriteLine("Rows read: " + recsOut);
            // Each row comes back as an object array of its field values.
            foreach (object[] row in (object[])rows)
                Console.WriteLine("  " + string.Join(" | ", row));

            Console.WriteLine("Server date: " + server.BuscarFechaServidor());
            // Closes the channel; later calls on this client fail.
            server.Dispose();
            return 0;
        }
    }
}
