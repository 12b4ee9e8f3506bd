// El arranque hace la parte de Unity y nada más: crea los objetos y componentes de la escena, llena sus campos
// del inspector (Motor.Rellenar) y conecta los eventos como lo haría la escena.
using System.Reflection;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Settings read from JSON with case-insensitive property names; properties missing from the file
/// keep these defaults, and Program then applies the command-line overrides. A null CarpetaDatos
/// leaves persistentDataPath unchanged.
/// </summary>
public sealed class Configuracion
{
    public string Api { get; set; } = "http://127.0.0.1:5080/";
    public int Sucursal { get; set; } = 1;
    public string NombreSucursal { get; set; } = "";
    public int Caja { get; set; } = 1;
    public int IdCajero { get; set; } = 1;
    public string NombreCajero { get; set; } = "";
    public string CarpetaDatos { get; set; }

    /// <summary>
    /// A missing file or invalid JSON throws here; Program only calls this after File.Exists
    /// succeeds.
    /// </summary>
    public static Configuracion Leer(string archivo) =>
        JsonSerializer.Deserialize<Configuracion>(File.ReadAllText(archivo), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
}

/// <summary>
/// Holds one component per type and one event object per name, all created by Armar and wired the
/// way the scene's inspector would be.
/// </summary>
public sealed class Escena
{
    // Las pantallas de src/ (empiezan inactivas, como paneles) y los objetos activos desde el inicio.
    public static readonly Type[] TiposPantallas =
    {
        typeof(POSProductosHandler), typeof(PosHandler), typeof(PagoHandler), typeof(NegocioFacturaHandler),
        typeof(ReporteDelMesCaja), typeof(VistaClienteCredito), typeof(AbonoCreditoCliente), typeof(ReporteDeAbonos),
        typeof(ReporteDeCreditos), typeof(VistaCategoriaServicios), typeof(CotizacionesHandler), typeof(DocumentosHandler),
        typeof(Anulacion), typeof(ModalConfirmacionUI)
    };
    /// <summary>
    /// These objects are switched on at the end of Armar; every screen stays inactive until 'abrir'
    /// or Abrir.
    /// </summary>
    private static readonly Type[] TiposActivos = { typeof(DataManager), typeof(ApiController), typeof(LoggerPersistente) };

    /// <summary>
    /// Keyed by exact type, so Get&lt;T&gt; throws KeyNotFoundException for a type that was never
    /// added.
    /// </summary>
    public readonly Dictionary<Type, Component> Componentes = new();
    public readonly Dictionary<string, ScriptableObject> Eventos = new();

    public T Get<T>() where T : Component => (T)Componentes[typeof(T)];

    public T Evento<T>(string nombre) where T : ScriptableObject => (T)Evento(nombre, typeof(T));

    /// <summary>
    /// Created lazily by name, so every caller asking for the same name shares one instance. The
    /// first request fixes its type, and a later Evento&lt;T&gt; with another type would fail its
    /// cast.
    /// </summary>
    public ScriptableObject Evento(string nombre, Type tipo)
    {
        if (!Eventos.TryGetValue(nombre, out var so))
        {
            so = (ScriptableObject)Activator.CreateInstance(tipo);
            so.name = nombre;
            Eventos[nombre] = so;
        }
        return so;
    }

    public void Abrir(Component pantalla) => pantalla.gameObject.SetActive(true);

    /// <summary>
    /// Order matters here. Objects are created inactive and given their components, the
    /// TabNavigation child is added, and then every inspector field is filled. Configuration and
    /// wiring come next, and only after that are the active objects switched on and the engine run.
    /// </summary>
    public static Escena Armar(Configuracion cfg)
    {
        Motor.Reiniciar();
        if (cfg.CarpetaDatos != null) Application.persistentDataPath = cfg.CarpetaDatos;
        var e = new Escena();

        foreach (var tipo in TiposActivos.Concat(TiposPantallas))
        {
            var go = new GameObject(tipo.Name);
            // Deactivated before AddComponent so no component is enabled before its fields are
            // filled.
            go.SetActive(false);
            e.Componentes[tipo] = go.AddComponent(tipo);
        }
        // TabNavigation vive en el panel de negocio factura.
        var tab = new GameObject(nameof(TabNavigation));
        // As a child of the invoice panel, it is active in the hierarchy only while that panel is
        // open.
        tab.transform.SetParent(e.Get<NegocioFacturaHandler>().transform);
        e.Componentes[typeof(TabNavigation)] = tab.AddComponent<TabNavigation>();

        // FilaDocumento y FilaVoucher comparten el nombre SeleccionarVoucher y el sentido (consultar el documento).
        foreach (var c in e.Componentes.Values.ToList()) Motor.Rellenar(c, e.Componentes, e.Evento);
        e.Configurar(cfg);
        e.Conectar();

        // Switched on last, so ApiController's Start (which requests the catalogs) already sees
        // DEFAULT_API and the connected listeners.
        foreach (var tipo in TiposActivos) e.Componentes[tipo].gameObject.SetActive(true);
        Motor.CorrerHastaInactivo();
        return e;
    }

    private void Configurar(Configuracion cfg)
    {
        var datos = Get<DataManager>();
        datos.sucursalActual = new Sucursal { id = cfg.Sucursal, nombre = cfg.NombreSucursal };
        datos.CajaActual = new Caja { Id = cfg.Caja };
        datos.Credenciales = new Credenciales { id = cfg.IdCajero, nombre = cfg.NombreCajero };
        // DEFAULT_API is prefixed to every route in EnviarSolicitud.
        Get<ApiController>().DEFAULT_API = cfg.Api;

        // Opciones del dropdown de tipo de pago (FilaImporte.GetTipoPago: 1 efectivo … 6 cheque) y campos numéricos.
        Get<PagoHandler>().filaImporte.TipoPago.options.AddRange(new[] { "Efectivo", "Débito", "Tarjeta de crédito", "Transferencia", "Cuenta corriente", "Cheque" });
        // The three listed Campo fields are made numeric by setting the private 'numerico' flag
        // through reflection. A renamed field or flag makes Armar throw here.
        foreach (var (pantalla, campo) in new (Type, string)[] { (typeof(AbonoCreditoCliente), "Abono_field"), (typeof(NegocioFacturaHandler), "Flete_field"), (typeof(NegocioFacturaHandler), "LeyRep_field") })
        {
            var c = (Campo)ValorCampo(Componentes[pantalla], campo);
            typeof(Campo).GetField("numerico", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(c, true);
        }
    }

    /// <summary>
    /// Reads a public or private instance field by exact name and returns null when the type has no
    /// such field.
    /// </summary>
    public static object ValorCampo(object componente, string nombre) =>
        componente.GetType().GetField(nombre, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(componente);

    private void Conectar()
    {
        var api = Get<ApiController>();
        var pos = Get<POSProductosHandler>();
        var credito = Get<VistaClienteCredito>();
        var mes = Get<ReporteDelMesCaja>();
        var abonos = Get<ReporteDeAbonos>();
        var modal = Get<ModalConfirmacionUI>();

        // Respuestas de la API → la pantalla que las usa.
        api.RespuestaProductos.OnEventRaised += pos.ActualizarListaProductos;
        api.RespuestaClientesConDeuda.OnEventRaised += Get<ReporteDeCreditos>().ListaDeudasRecibidas;
        api.RespuestaCreditoCliente.OnEventRaised += credito.CreditoClienteRecibido;
        api.RespuestaHistorialCredito.OnEventRaised += credito.HistorialCreditoRecibido;
        // After a credit-status update, the selected client's credit is requested again.
        api.RespuestaActualizarEstadoCreditoCliente.OnEventRaised += credito.SolicitarCreditoClienteSeleccionado;
        api.RespuestaTotalesRecaudados.OnEventRaised += mes.ActualizarListaVentas;
        api.RespuestaRetirosMes.OnEventRaised += mes.SumarTotalEnRetiros;
        api.RespuestaNegocios.OnEventRaised += Get<NegocioFacturaHandler>().NegociosRecibidos;
        api.RespuestaDocumentosPorTipo.OnEventRaised += Get<CotizacionesHandler>().ActualizarListaCotizaciones;
        api.RespuestaDocumentosPorTipos.OnEventRaised += Get<DocumentosHandler>().ActualizarListaDocumentos;
        api.RespuestaAbonosCreditoDia.OnEventRaised += abonos.ListaAbonosRecibidas;
        // Day and month credit payments share the same handler.
        api.RespuestaAbonosCreditoMes.OnEventRaised += abonos.ListaAbonosRecibidas;

        // El dropdown de subcategorías aplica los filtros (en la escena, su On Value Changed).
        pos.FiltroSubcategorias.onValueChanged.AddListener(_ => pos.AplicarFiltros());

        // Eventos de las filas → su receptor.
        Evento<GameEventIntIntSO>("AgregarProductoACarro").OnEventRaised += Get<PosHandler>().AgregarProductoACarro;
        Evento<GameEventIntSO>("SeleccionarVoucher").OnEventRaised += Get<CotizacionesHandler>().CargarCotizacion;
        // The credit panel is opened before the request, so it is active when the reply arrives.
        Evento<GameEventStringSO>("VistaCredito").OnEventRaised += rut => { Abrir(credito); credito.SolicitarCreditoCliente(rut); };
        Evento<GameEventSO>("ActualizarTotales").OnEventRaised += Get<PagoHandler>().CalcularTotales;

        // ModalAdmin → el modal de confirmación, cuyo aceptar hace la acción de la pantalla.
        var confirmacion = modal.eventoConfirmacion;
        // The confirmation object is shared: each ModalAdmin overwrites OnConfirm and clears
        // OnCancel before opening the modal, so the last screen to open it decides what 'accept'
        // does.
        Get<Anulacion>().ModalAdmin.AddListener(() => { confirmacion.OnConfirm = Get<Anulacion>().AnularPago; confirmacion.OnCancel = null; Abrir(modal); });
        credito.ModalAdmin.AddListener(() => { confirmacion.OnConfirm = credito.AltaCredito; confirmacion.OnCancel = null; Abrir(modal); });

        // Los eventos persistentes de los prefabs de filas (campos y botones → métodos de la fila).
        Motor.AlInstanciar += ConectarFila;
    }

    /// <summary>
    /// For each row type, the pairs of inspector field and public method that the field's event
    /// must call.
    /// </summary>
    private static readonly Dictionary<Type, (string campo, string metodo)[]> EventosDeFilas = new()
    {
        [typeof(FilaImporte)] = new[] { ("ComprobanteInput", "UpdateComprobante"), ("AbonoInput", "UpdateAbono"), ("TipoPago", "OnDropdownTipoPagoChange") },
        [typeof(FilaItem)] = new[] { ("boorarBoton", "RemoverItem"), ("descuentoBoton", "BuscarDescuentos"), ("incrementBoton", "IncrementarCantidad"), ("decrementBoton", "DecrementarCantidad") },
        [typeof(FilaNegocioFactura)] = new[]
        {
            ("PrecioUnitario_Input", "updatePrecioUnitario"), ("flete_Input", "updateFlete"), ("credito_Input", "updateCredito"),
            ("leyRep_Input", "updateLeyRep"), ("margen_Input", "updateMargen"), ("variacion_Input", "updateVariacion"),
            ("precioFinal_Input", "updatePrecioFinal"), ("flete_valor_Input", "updateFleteValor"), ("leyRep_valor_Input", "updateLeyRepValor")
        },
        [typeof(FilaAbonoCredito)] = new[] { ("VerCreditoButton", "VerCreditoCliente"), ("VerDocumentoButton", "VerDocumento") },
        [typeof(FilaDeudaCredito)] = new[] { ("VerCreditoButton", "VerCreditoCliente"), ("VerDocumentoButton", "VerDocumento") },
        [typeof(FilaHistorialCredito)] = new[] { ("verButton", "VerDocumento") },
        [typeof(FilaRotacionStock)] = new[] { ("Ver", "VerDocumento") },
        [typeof(FilaVentaItemReporte)] = new[] { ("Ver", "VerDocumento") },
    };

    /// <summary>
    /// Rows of other types are left alone, and fields that are not an input field, dropdown or
    /// button are skipped. The method is looked up by exact public name, so a missing one fails
    /// only when the event fires. Input fields pass their text, dropdowns their index, and buttons
    /// no arguments.
    /// </summary>
    private static void ConectarFila(Component fila)
    {
        if (!EventosDeFilas.TryGetValue(fila.GetType(), out var conexiones)) return;
        foreach (var (campo, metodo) in conexiones)
        {
            var m = fila.GetType().GetMethod(metodo);
            switch (ValorCampo(fila, campo))
            {
                case TMP_InputField input: input.onValueChanged.AddListener(texto => m.Invoke(fila, new object[] { texto })); break;
                case TMP_Dropdown dropdown: dropdown.onValueChanged.AddListener(valor => m.Invoke(fila, new object[] { valor })); break;
                case Button boton: boton.onClick.AddListener(() => m.Invoke(fila, null)); break;
            }
        }
    }
}
