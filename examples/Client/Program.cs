/*
 * Points a KNmTipop at the host and port given as the first two arguments, then logs in with the
 * next two. It prints the login code, the returned items and the error text, and asks for the
 * server date and provider names only when the login is accepted (code -1).
 */
using System;
using KNmTipopBD;

namespace Client
{
    /// <summary>
    /// Does the desktop client's part: Client.exe HOST PORT USER PASSWORD.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmTipop server = new KNmTipop();
            server.Set_Appserver(args[0], args[1]);
            int code = server.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string error);
            Console.WriteLine("ProgramLogin: " + code);
            // A dataOut that is null or not an object[] prints no items.
            foreach (object item in dataOut as object[] ?? new object[0])
            {
                Console.WriteLine("  " + item);
            }
            Console.WriteLine("Error: " + error);
            if (code == -1)
            {
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
                foreach (object name in (object[])server.AS_GetProviderNames())
                {
                    Console.WriteLine("Provider: " + name);
                }
            }
            server.Dispose();
        }
    }
}
