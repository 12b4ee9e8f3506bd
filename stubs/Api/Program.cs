// Arranque del stand-in del back-end: dotnet run --project stubs/Api -- <archivo de datos> [dirección]
using ApiStandIn;

if (args.Length < 1)
{
    Console.Error.WriteLine("Uso: dotnet run --project stubs/Api -- <datos.json> [http://127.0.0.1:5080/]");
    return 2;
}
string direccion = args.Length > 1 ? args[1] : "http://127.0.0.1:5080/";
using var servidor = new Servidor(args[0]);
servidor.Iniciar(direccion);
Console.WriteLine($"API stand-in escuchando en {direccion} con {args[0]} (Ctrl+C para terminar)");
var fin = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; fin.Set(); };
fin.Wait();
return 0;
