// Does the COM client's part: connects, logs in, then prints the server's date, its provider
// names and the rows of a statement.
// Usage: dotnet run --project example -- HOST PORT USER PASSWORD SQL
using System;
using System.Runtime.InteropServices;
using AppServerBridge;

AppServerClient client = new AppServerClient();
client.Set_Appserver(args[0], args[1]);
int result = client.ProgramLogin(new object[] { args[2], args[3] }, out _, out string text);
Console.WriteLine("Login: " + result + " " + text);
try
{
    Console.WriteLine("Server date: " + client.BuscarFechaServidor());
    Console.WriteLine("Providers: " + client.AS_GetProviderNames());
    Console.WriteLine("SQL: " + client.EjecutarSQL(new object[] { args[4] }, out object rows, out string error) + " " + error);
    foreach (object[] row in (object[])rows)
    {
        Console.WriteLine(string.Join(" | ", row));
    }
}
catch (COMException e)
{
    Console.WriteLine(e.Message);
}
client.Dispose();
