// El arranque: dotnet run --project examples/Escena -- [--config ARCHIVO] [--api URL] [--sucursal N] [--caja N]
//   [--cajero N] [--nombre-cajero TEXTO] [--carpeta DIR]
// Arma la escena contra la API configurada y lee comandos de la consola (escriba 'ayuda').
using UnityEngine;

string archivo = Path.Combine(AppContext.BaseDirectory, "configuracion.json");
for (int i = 0; i + 1 < args.Length; i += 2) if (args[i] == "--config") archivo = args[i + 1];
var cfg = File.Exists(archivo) ? Configuracion.Leer(archivo) : new Configuracion();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    string v = args[i + 1];
    switch (args[i])
    {
        case "--api": cfg.Api = v; break;
        case "--sucursal": cfg.Sucursal = int.Parse(v); break;
        case "--caja": cfg.Caja = int.Parse(v); break;
        case "--cajero": cfg.IdCajero = int.Parse(v); break;
        case "--nombre-cajero": cfg.NombreCajero = v; break;
        case "--carpeta": cfg.CarpetaDatos = v; break;
    }
}

var escena = Escena.Armar(cfg);
escena.Evento<GameEventStringSO>("Modal").OnEventRaised += m => Console.WriteLine($"[Modal] {m}");
escena.Get<ApiController>().RespuestaConsultaCliente.OnEventRaised += m => Console.WriteLine($"[RespuestaConsultaCliente] {m}");
Console.WriteLine($"TPV Priralin — sucursal {cfg.Sucursal}, caja {cfg.Caja}, cajero {cfg.NombreCajero}, API {cfg.Api}");
Console.WriteLine("Escriba 'ayuda' para ver los comandos.");

var consola = new Consola(escena, Console.Out);
while (true)
{
    Console.Write("> ");
    string linea = Console.ReadLine();
    if (linea == null) break;
    if (Console.IsInputRedirected) Console.WriteLine(linea);
    if (!consola.Ejecutar(linea)) break;
}
return 0;
