// Plays the host's part that the Delphi client plays through COM:
// dotnet run --project examples/Cliente -- localhost:PORT KNmMpfieWCF USER PASSWORD [SQL...]
using System;
using KNmMpfieBD;

class Program
{
    static int Main(string[] args)
    {
        using (var kactus = new KNmMpfie())
        {
            // args[0] is host:port and args[1] the service; Set_Appserver must come before
            // ProgramLogin.
            kactus.Set_Appserver(args[0], args[1]);
            object data;
            string error;
            // A return of 1 means failure, with the reason in error; the calls below run only
            // after a 0.
            if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out data, out error) == 1)
            {
                Console.WriteLine("Login failed: " + error);
                return 1;
            }
            // Each argument from index 4 on is one SQL statement; a failing one is reported and
            // the loop moves on to the next.
            for (int i = 4; i < args.Length; i++)
            {
                object rows;
                if (kactus.EjecutarSQL(new object[] { args[i] }, out rows, out error) == 1)
                {
                    Console.WriteLine(args[i] + " -> error: " + error);
                    continue;
                }
                // rows is an array of rows, each an object array of column values.
                Console.WriteLine(args[i] + " -> " + ((object[])rows).Length + " rows");
                foreach (object[] row in (object[])rows)
                    Console.WriteLine("  " + string.Join(" | ", row));
            }
            Console.WriteLine("Providers: " + kactus.AS_GetProviderNames());
            Console.WriteLine("Server date: " + kactus.BuscarFechaServidor());
        }
        return 0;
    }
}
