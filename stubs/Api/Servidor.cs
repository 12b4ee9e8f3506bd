// Stand-in del back-end REST de la tienda (no es el back-end real): un HttpListener en 127.0.0.1 que atiende
// las rutas que llama ApiController desde un almacén en memoria cargado de un archivo JSON, y hace el trabajo
// de verdad (filtros, sumas, cambios). Respuestas con el sobre {success, error, mensaje, objetoGenerico}, salvo un GET a api/<lista del archivo>.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiStandIn;

public sealed class Servidor : IDisposable
{
    private sealed class Rechazo(string error) : Exception(error);

    private static readonly JsonNodeOptions SinMayusculas = new() { PropertyNameCaseInsensitive = true };
    private readonly JsonObject datos;
    private readonly HttpListener listener = new();
    private readonly Dictionary<string, Func<JsonNode, (JsonNode, string)>> rutas;
    private readonly object candado = new();

    public Servidor(string archivoDatos)
    {
        datos = JsonNode.Parse(File.ReadAllText(archivoDatos)).AsObject();
        rutas = new()
        {
            ["api/clientes/consultar"] = b => (ClientePorRut(S(b["rut"])).DeepClone(), "Cliente encontrado."),
            ["api/clientes/persona"] = b => (ClientePorRut(S(b["rut"])).DeepClone(), "Datos de persona encontrados."),
            ["api/clientes/empresa"] = b => (ClientePorRut(S(b["rut"])).DeepClone(), "Datos de empresa encontrados."),
            ["api/clientes/alta-persona"] = b => AltaCliente(b, S(b["nombre"]), (int)tipoCliente.Particular),
            ["api/clientes/alta-empresa"] = b => AltaCliente(b, S(b["razon_social"]), (int)tipoCliente.Empresa),
            ["api/clientes/estado-credito"] = EstadoCredito,
            ["api/credito/consultar"] = b => (CreditoPorRut(S(b["rutPersona"])), "Crédito encontrado."),
            ["api/credito/cupo"] = Cupo,
            ["api/credito/abonar"] = Abonar,
            ["api/credito/abonos-dia"] = b => (Abonos(b, f => f.Date == D8(b["fechaDia"]).Date), "Abonos del día."),
            ["api/credito/abonos-mes"] = b => (Abonos(b, f => f.Month == I(b["mes"]) && f.Year == I(b["anio"])), "Abonos del mes."),
            ["api/credito/deudores"] = Deudores,
            ["api/credito/historial"] = b => (Movimientos(m => I(m["idCredito"]) == I(b["idCredito"])), "Historial del crédito."),
            ["api/productos/sucursal"] = Productos,
            ["api/negocios/ultimos"] = UltimosNegocios,
            ["api/negocios/cargar"] = CargarNegocios,
            ["api/caja/totales-dia"] = TotalesPorDia,
            ["api/caja/retiros"] = Retiros,
            ["api/documentos/tipo"] = b => (Documentos(I(b["idSucursal"]), [I(b["idTipoDocumento"])]), "Documentos encontrados."),
            ["api/documentos/tipos"] = b => (Documentos(I(b["idSucursal"]), b["idTiposDocumento"].AsArray().Select(I).ToList()), "Documentos encontrados."),
            ["api/documentos/anular"] = Anular,
            ["api/servicios/tipo"] = TipoServicio,
            ["api/catalogos"] = _ => (Catalogos(), "Catálogos."),
        };
    }

    private enum tipoCliente { Particular = 1, Empresa = 2 }

    public void Iniciar(string direccion)
    {
        listener.Prefixes.Add(direccion);
        listener.Start();
        Task.Run(Atender);
    }

    public void Dispose() => listener.Close();

    private async Task Atender()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Responder(ctx));
        }
    }

    private void Responder(HttpListenerContext ctx)
    {
        string ruta = ctx.Request.Url.AbsolutePath.Trim('/'), lista;
        // Un GET a api/<lista del archivo de datos> responde esa lista sola, sin sobre (así la lee TestURI).
        lock (candado) lista = ctx.Request.HttpMethod == "GET" && ruta.StartsWith("api/") ? (datos[ruta[4..]] as JsonArray)?.ToJsonString() : null;
        if (lista != null)
        {
            Escribir(ctx, lista);
            return;
        }
        var sobre = new JsonObject { ["success"] = false, ["error"] = null, ["mensaje"] = null, ["objetoGenerico"] = null };
        try
        {
            string cuerpo = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            JsonNode body = string.IsNullOrWhiteSpace(cuerpo) ? new JsonObject() : JsonNode.Parse(cuerpo, SinMayusculas);
            if (!rutas.TryGetValue(ruta, out var ruta_))
            {
                ctx.Response.StatusCode = 404;
                throw new Rechazo("Ruta desconocida: " + ruta);
            }
            lock (candado)
            {
                var (objeto, mensaje) = ruta_(body);
                sobre["success"] = true;
                sobre["mensaje"] = mensaje;
                sobre["objetoGenerico"] = objeto;
            }
        }
        catch (Rechazo r) { sobre["error"] = r.Message; }
        catch (Exception e) { sobre["error"] = "Error del servidor: " + e.Message; }
        Escribir(ctx, sobre.ToJsonString());
    }

    private static void Escribir(HttpListenerContext ctx, string json)
    {
        byte[] salida = Encoding.UTF8.GetBytes(json);
        ctx.Response.ContentType = "application/json";
        ctx.Response.OutputStream.Write(salida);
        ctx.Response.Close();
    }

    // ---------- utilidades ----------
    private static string S(JsonNode n) => n?.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n?.ToJsonString();
    private static decimal D(JsonNode n) => n == null || n.GetValueKind() == JsonValueKind.Null ? 0 : decimal.Parse(S(n), NumberStyles.Float, CultureInfo.InvariantCulture);
    private static int I(JsonNode n) => (int)D(n);
    private static DateTime D8(JsonNode n) => DateTime.Parse(S(n), CultureInfo.InvariantCulture);
    private JsonArray Tabla(string nombre) => datos[nombre] as JsonArray ?? (JsonArray)(datos[nombre] = new JsonArray());
    private static int SiguienteId(JsonArray t, string campo = "id") => t.Count == 0 ? 1 : t.Max(x => I(x[campo])) + 1;
    private static string Ahora() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
    private string Nombre(string tabla, JsonNode id) => S(Tabla(tabla).FirstOrDefault(x => I(x["id"]) == I(id))?["nombre"]);

    private JsonNode ClientePorRut(string rut) =>
        Tabla("clientes").FirstOrDefault(c => S(c["id_rut"]) == rut) ?? throw new Rechazo($"No existe cliente con RUT {rut}.");

    private JsonNode Credito(JsonNode id) =>
        Tabla("creditos").FirstOrDefault(c => I(c["idCredito"]) == I(id)) ?? throw new Rechazo($"No existe el crédito {S(id)}.");

    // ---------- clientes y crédito ----------
    private (JsonNode, string) AltaCliente(JsonNode b, string nombre, int tipo)
    {
        string rut = S(b["rut"]);
        if (string.IsNullOrWhiteSpace(rut)) throw new Rechazo("Debe ingresar el RUT.");
        var tabla = Tabla("clientes");
        var cliente = tabla.FirstOrDefault(c => S(c["id_rut"]) == rut);
        if (cliente == null)
        {
            cliente = new JsonObject
            {
                ["id"] = SiguienteId(tabla), ["id_rut"] = rut, ["fecha_alta"] = Ahora(), ["fecha_baja"] = null, ["estado"] = true,
                ["posee_credito"] = false, ["id_credito"] = null, ["id_tipoCliente"] = tipo, ["id_direccion"] = null, ["id_contacto"] = null
            };
            tabla.Add(cliente);
        }
        cliente["nombre"] = nombre;
        foreach (var (clave, valor) in b.AsObject())
            if (clave != "rut") cliente[clave.ToLowerInvariant()] = valor?.DeepClone();
        return (cliente.DeepClone(), "Cliente registrado.");
    }

    private (JsonNode, string) EstadoCredito(JsonNode b)
    {
        var cliente = Tabla("clientes").FirstOrDefault(c => I(c["id"]) == I(b["idCliente"])) ?? throw new Rechazo($"No existe el cliente {S(b["idCliente"])}.");
        bool posee = b["poseeCredito"].GetValue<bool>();
        cliente["posee_credito"] = posee;
        return (cliente.DeepClone(), posee ? "Crédito activado." : "Crédito bloqueado.");
    }

    private JsonNode CreditoPorRut(string rut)
    {
        var cliente = ClientePorRut(rut);
        if (cliente["id_credito"] == null) throw new Rechazo($"El cliente {rut} no tiene crédito.");
        var c = Credito(cliente["id_credito"]);
        return new JsonObject
        {
            ["rutPersona"] = rut, ["nombreCompleto"] = S(cliente["nombre"]), ["idCliente"] = I(cliente["id"]),
            ["clienteFechaAlta"] = S(cliente["fecha_alta"]), ["clienteFechaBaja"] = S(cliente["fecha_baja"]),
            ["clienteEstado"] = cliente["estado"]?.DeepClone(), ["clientePoseeCredito"] = cliente["posee_credito"]?.DeepClone(),
            ["clienteIdTipoCliente"] = I(cliente["id_tipoCliente"]), ["idCredito"] = I(c["idCredito"]),
            ["cupo"] = D(c["cupo"]), ["cupoUtilizado"] = D(c["cupoUtilizado"]), ["vencimientoPeriodo"] = D(c["vencimientoPeriodo"]),
            ["creditoFechaAlta"] = S(c["creditoFechaAlta"]), ["creditoFechaBaja"] = S(c["creditoFechaBaja"]),
            ["creditoFechaModificacion"] = S(c["creditoFechaModificacion"]), ["diaPago"] = I(c["diaPago"]), ["interez"] = c["interez"]?.DeepClone()
        };
    }

    private (JsonNode, string) Cupo(JsonNode b)
    {
        var c = Credito(b["idCredito"]);
        c["cupo"] = D(b["cupo"]);
        c["creditoFechaModificacion"] = Ahora();
        return (c.DeepClone(), "Cupo actualizado.");
    }

    private (JsonNode, string) Abonar(JsonNode b)
    {
        var c = Credito(b["idCredito"]);
        decimal monto = D(b["monto"]);
        if (monto <= 0) throw new Rechazo("El monto del abono debe ser mayor que cero.");
        if (monto > D(c["cupoUtilizado"])) throw new Rechazo("El abono no puede superar la deuda actual.");
        c["cupoUtilizado"] = D(c["cupoUtilizado"]) - monto;
        var movimientos = Tabla("movimientosCredito");
        movimientos.Add(new JsonObject
        {
            ["id"] = SiguienteId(movimientos), ["idCredito"] = I(c["idCredito"]), ["fecha"] = Ahora(), ["monto"] = monto,
            ["idDocumento"] = null, ["comentario"] = S(b["comentario"]), ["idSucursal"] = I(b["idSucursal"]),
            ["idCajero"] = I(b["idCajero"]), ["tipoMovimientoNombre"] = "Abono"
        });
        return (c.DeepClone(), "Abono registrado.");
    }

    private JsonArray Movimientos(Func<JsonNode, bool> filtro)
    {
        var salida = new JsonArray();
        foreach (var m in Tabla("movimientosCredito").Where(filtro).OrderBy(m => D8(m["fecha"])))
        {
            var cliente = Tabla("clientes").FirstOrDefault(c => I(c["id_credito"]) == I(m["idCredito"]));
            var fila = m.DeepClone();
            fila["nombreSucursal"] = Nombre("sucursales", m["idSucursal"]);
            fila["nombreCajero"] = Nombre("cajeros", m["idCajero"]);
            fila["rutCliente"] = S(cliente?["id_rut"]);
            fila["nombreCliente"] = S(cliente?["nombre"]);
            salida.Add(fila);
        }
        return salida;
    }

    private JsonArray Abonos(JsonNode b, Func<DateTime, bool> enFecha) =>
        Movimientos(m => S(m["tipoMovimientoNombre"]) == "Abono" && enFecha(D8(m["fecha"]))
                         && (b["idSucursal"] == null || I(m["idSucursal"]) == I(b["idSucursal"])));

    private (JsonNode, string) Deudores(JsonNode b)
    {
        int sucursal = I(b["idSucursal"]);
        var salida = new JsonArray();
        foreach (var c in Tabla("creditos").Where(c => D(c["cupoUtilizado"]) > 0))
        {
            var uso = Movimientos(m => I(m["idCredito"]) == I(c["idCredito"]) && I(m["idSucursal"]) == sucursal && S(m["tipoMovimientoNombre"]) != "Abono").LastOrDefault();
            if (uso == null) continue;
            var cliente = Tabla("clientes").FirstOrDefault(x => I(x["id_credito"]) == I(c["idCredito"]));
            salida.Add(new JsonObject
            {
                ["idCliente"] = I(cliente?["id"]), ["rutCliente"] = S(uso["rutCliente"]), ["nombreCliente"] = S(uso["nombreCliente"]),
                ["idCredito"] = I(c["idCredito"]), ["cupoUtilizado"] = D(c["cupoUtilizado"]), ["fechaUltimoUso"] = S(uso["fecha"]),
                ["montoUltimoUso"] = D(uso["monto"]), ["idDocumento"] = I(uso["idDocumento"]), ["idCajero"] = I(uso["idCajero"]),
                ["nombreCajero"] = S(uso["nombreCajero"]), ["idSucursal"] = sucursal, ["nombreSucursal"] = S(uso["nombreSucursal"]),
                ["diasDesdeUltimoUso"] = (DateTime.Today - D8(uso["fecha"]).Date).Days
            });
        }
        return (salida, "Clientes con deuda.");
    }

    // ---------- productos y negocios ----------
    private JsonNode UltimoNegocio(int idProducto, int idSucursal) =>
        Tabla("negocios").Where(n => I(n["idProducto"]) == idProducto && I(n["idSucursal"]) == idSucursal).LastOrDefault();

    private (JsonNode, string) Productos(JsonNode b)
    {
        int sucursal = I(b["idSucursal"]);
        var salida = new JsonArray();
        foreach (var p in Tabla("productos"))
        {
            foreach (var s in p["stock"].AsArray().Where(s => I(s["idSucursal"]) == sucursal))
            {
                var fila = p.DeepClone().AsObject();
                fila.Remove("stock");
                fila["totalStock"] = I(s["total"]);
                fila["idUbicacionStock"] = I(s["idUbicacionStock"]);
                fila["nombreUbicacion"] = S(s["nombreUbicacion"]);
                fila["costoFacturaNeto"] = UltimoNegocio(I(p["id"]), sucursal)?["costoFacturaNeto"]?.DeepClone();
                salida.Add(fila);
            }
        }
        return (salida, "Productos de la sucursal.");
    }

    private (JsonNode, string) UltimosNegocios(JsonNode b)
    {
        int sucursal = I(b["idSucursal"]);
        var ids = b["idProductos"].AsArray().Select(I).Distinct();
        return (new JsonArray(ids.Select(id => UltimoNegocio(id, sucursal)?.DeepClone()).Where(n => n != null).ToArray()), "Últimos negocios.");
    }

    private (JsonNode, string) CargarNegocios(JsonNode b)
    {
        var cargados = b.AsArray();
        foreach (var n in cargados)
        {
            var negocio = new JsonObject();
            foreach (var (clave, valor) in n.AsObject()) negocio[char.ToLowerInvariant(clave[0]) + clave[1..]] = valor?.DeepClone();
            decimal costo = D(negocio["costoTotal"]);
            negocio["margen"] = costo > 0 ? Math.Round((D(negocio["neto"]) / costo - 1) * 100, 1) : 0;
            negocio["fecha"] = Ahora();
            Tabla("negocios").Add(negocio);
            var producto = Tabla("productos").FirstOrDefault(p => I(p["id"]) == I(negocio["idProducto"])) ?? throw new Rechazo($"No existe el producto {S(negocio["idProducto"])}.");
            producto["precio"] = D(negocio["precioFinal"]);
        }
        return (null, $"Se cargaron {cargados.Count} precios.");
    }

    // ---------- caja ----------
    private static bool EnMes(JsonNode fecha, JsonNode b) => D8(fecha).Month == I(b["mes"]) && D8(fecha).Year == I(b["anio"]);

    private (JsonNode, string) TotalesPorDia(JsonNode b)
    {
        string[] campos = { "", "efectivo", "tarjetaDebito", "tarjetaCredito", "transferenciaBancaria", "cuentaCorriente", "cheque" };
        var dias = Tabla("documentos")
            .Where(d => I(d["idSucursal"]) == I(b["idSucursal"]) && I(d["idCaja"]) == I(b["idCaja"]) && EnMes(d["fechaEmision"], b))
            .Where(d => I(d["idTipoDocumento"]) is not (4 or 16 or 17))
            .GroupBy(d => D8(d["fechaEmision"]).Date).OrderBy(g => g.Key);
        var salida = new JsonArray();
        foreach (var dia in dias)
        {
            var fila = new JsonObject { ["fecha"] = dia.Key.ToString("yyyy-MM-dd") };
            for (int tipo = 1; tipo < campos.Length; tipo++)
                fila[campos[tipo]] = dia.SelectMany(d => d["pagos"]?.AsArray() ?? []).Where(p => I(p["idTipoPago"]) == tipo).Sum(p => D(p["monto"]));
            fila["totalRecaudado"] = campos.Skip(1).Sum(c => D(fila[c]));
            salida.Add(fila);
        }
        return (salida, "Totales por día.");
    }

    private (JsonNode, string) Retiros(JsonNode b) =>
        (new JsonArray(Tabla("retiros").Where(r => I(r["idSucursal"]) == I(b["idSucursal"]) && I(r["idCaja"]) == I(b["idCaja"]) && EnMes(r["fecha"], b))
            .Select(r => r.DeepClone()).ToArray()), "Retiros del mes.");

    // ---------- documentos ----------
    private JsonArray Documentos(int idSucursal, List<int> tipos) =>
        new(Tabla("documentos").Where(d => I(d["idSucursal"]) == idSucursal && tipos.Contains(I(d["idTipoDocumento"]))).Select(d => d.DeepClone()).ToArray());

    private (JsonNode, string) Anular(JsonNode b)
    {
        int numero = I(b["numeroDocumento"]);
        var doc = Tabla("documentos").FirstOrDefault(d => I(d["numeroDocumento"]) == numero && I(d["idTipoDocumento"]) is not (16 or 17))
                  ?? throw new Rechazo($"No existe el documento {numero}.");
        doc["idTipoDocumento"] = I(doc["idTipoDocumento"]) is 5 or 13 ? 16 : 17;
        doc["comentarios"] = ((S(doc["comentarios"]) ?? "") + " Anulado: " + S(b["motivo"])).Trim();
        return (doc.DeepClone(), $"Documento {numero} anulado.");
    }

    // ---------- servicios y catálogos ----------
    private (JsonNode, string) TipoServicio(JsonNode b)
    {
        var tabla = Tabla("tiposServicios");
        string nombre = S(b["tipoServicioNombre"]);
        if (b["id"] == null)
        {
            var nuevo = new JsonObject { ["id"] = SiguienteId(tabla), ["tipoServicioNombre"] = nombre };
            tabla.Add(nuevo);
            return (nuevo.DeepClone(), "Categoría creada.");
        }
        var tipo = tabla.FirstOrDefault(t => I(t["id"]) == I(b["id"])) ?? throw new Rechazo($"No existe la categoría {S(b["id"])}.");
        tipo["tipoServicioNombre"] = nombre;
        return (tipo.DeepClone(), "Categoría modificada.");
    }

    private JsonObject Catalogos()
    {
        var salida = new JsonObject();
        foreach (var nombre in new[] { "categorias", "marcas", "origenes", "sucursales", "plazas", "tiposServicios" })
            salida[nombre] = Tabla(nombre).DeepClone();
        return salida;
    }
}
