/*
 * Sends JSON requests to the API and turns each reply into data on DataManager plus the raising of
 * a GameEventSO that screens listen to. Every request method builds a view model and either starts
 * EnviarSolicitud as a coroutine or returns it for the caller to start. EnviarSolicitud prefixes
 * DEFAULT_API, waits for the reply and parses it. It then reports an error through OffCargaScreen
 * and Modal, or runs the route's callback. Callbacks write through DataManager.Instance, so
 * DataManager must be awake before any reply is handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Logica.Negocio;
using Newtonsoft.Json;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; if several instances exist, the last one awakened is the one reachable
    /// here.
    /// </summary>
    public static ApiController Instance;

    [Header("API")]
    [Space]
    // Dirección base de la API (se fija en la escena).
    public string DEFAULT_API;

    private const string CONSULTA_CLIENTE = "api/clientes/consultar";
    private const string DATA_PERSONA = "api/clientes/persona";
    private const string DATA_EMPRESA = "api/clientes/empresa";
    private const string ALTA_CLIENTE_PERSONA = "api/clientes/alta-persona";
    private const string ALTA_CLIENTE_EMPRESA = "api/clientes/alta-empresa";
    private const string CONSULTAR_CREDITO_CLIENTE = "api/credito/consultar";
    private const string ACTUALIZAR_ESTADO_CLIENTE = "api/clientes/estado-credito";
    private const string ACTUALIZAR_CUPO_CREDITO = "api/credito/cupo";
    private const string ABONAR_CUPO_CREDITO = "api/credito/abonar";
    private const string OBTENER_ABONOS_DIA = "api/credito/abonos-dia";
    private const string OBTENER_ABONOS_MES = "api/credito/abonos-mes";
    private const string OBTENER_CLIENTES_CON_DEUDA_POR_SUCURSAL = "api/credito/deudores";
    private const string HISTORIAL_CREDITO = "api/credito/historial";
    private const string LISTAR_PRODUCTOS_NEGOCIO = "api/productos/sucursal";
    private const string OBTENER_ULTIMOS_NEGOCIOS = "api/negocios/ultimos";
    private const string CARGAR_NEGOCIO_FACTURA = "api/negocios/cargar";
    private const string TOTALES_POR_DIA_Y_CAJA = "api/caja/totales-dia";
    private const string RETIROS_POR_MES_Y_CAJA = "api/caja/retiros";
    private const string DOCUMENTOS_POR_TIPO = "api/documentos/tipo";
    private const string DOCUMENTOS_POR_TIPOS = "api/documentos/tipos";
    private const string ANULAR_PAGO = "api/documentos/anular";
    private const string ALTA_TIPO_SERVICIO = "api/servicios/tipo";
    private const string CATALOGOS = "api/catalogos";

    /// <summary>
    /// The member name becomes the HTTP method through ToString, so these names must stay uppercase
    /// verbs.
    /// </summary>
    public enum RequestType
    {
        GET,
        POST
    }

    [Header("Eventos")]
    [Space]
    public GameEventSO OffCargaScreen;
    /// <summary>
    /// Carries the API's error text, processing exceptions, and the 'mensaje' of write routes.
    /// </summary>
    public GameEventStringSO Modal;
    public GameEventStringSO RespuestaConsultaCliente;
    public GameEventSO RespuestaDatosEmpresa;
    public GameEventSO RespuestaDatosPersona;
    public GameEventSO AltaClientesExitosa;
    public GameEventSO RespuestaAbonosCreditoDia;
    public GameEventSO RespuestaAbonosCreditoMes;
    public GameEventSO RespuestaAbonarCupoCredito;
    public GameEventSO RespuestaClientesConDeuda;
    public GameEventSO RespuestaActualizarCupoCredito;
    public GameEventSO RespuestaActualizarEstadoCreditoCliente;
    public GameEventSO RespuestaCreditoCliente;
    public GameEventSO RespuestaHistorialCredito;
    public GameEventSO RespuestaProductos;
    public GameEventSO RespuestaNegocios;
    public GameEventSO RespuestaCargaNegocioFactura;
    public GameEventSO RespuestaTotalesRecaudados;
    public GameEventSO RespuestaRetirosMes;
    public GameEventSO RespuestaDocumentosPorTipo;
    public GameEventSO RespuestaDocumentosPorTipos;
    public GameEventSO RespuestaAnularPago;
    public GameEventSO RespuestaTipoServicio;
    public GameEventSO RespuestaCatalogos;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        StartCoroutine(CargarCatalogosAPI());
    }

    /// <summary>
    /// A body is attached only when modelo is not null (the catalog GET has none), while
    /// Content-Type is always set. The caller owns and disposes the request.
    /// </summary>
    public UnityWebRequest CreateRequestData(string ruta, RequestType tipo, object modelo)
    {
        UnityWebRequest request = new UnityWebRequest(ruta, tipo.ToString());
        if (modelo != null)
        {
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(modelo)));
        }
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        return request;
    }

    // Envía la solicitud y, si la respuesta trae success, entrega su objetoGenerico; si no, avisa el error.
    private IEnumerator EnviarSolicitud(string ruta, RequestType tipo, object modelo, Action<JSONNode> alRecibir)
    {
        // The full URL is DEFAULT_API followed by the relative route.
        UnityWebRequest request = CreateRequestData(DEFAULT_API + ruta, tipo, modelo);

        yield return request.SendWebRequest();

        try
        {
            // A reply that is not a JSON object fails here and ends in the catch, shown as a
            // processing error.
            var response = (JSONObject)JSON.Parse(request.downloadHandler.text);

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(response["error"]);
                // Disposed here because yield break skips the Dispose at the end.
                request.Dispose();
                yield break;
            }

            // The callback runs inside the try, so a deserialization failure is also reported as
            // 'Error al procesar respuesta'.
            alRecibir(response);
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            Debug.Log("Error " + ruta + ": " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar respuesta: " + e.Message);
        }

        request.Dispose();
    }

    /// <summary>
    /// Converts through text: the SimpleJSON node is written out and read back by Newtonsoft into
    /// T.
    /// </summary>
    private static T Leer<T>(JSONNode objetoGenerico)
    {
        return JsonConvert.DeserializeObject<T>(objetoGenerico.ToString());
    }

    /// <summary>
    /// Returns the unstarted enumerator; Start is what runs it.
    /// </summary>
    private IEnumerator CargarCatalogosAPI()
    {
        return EnviarSolicitud(CATALOGOS, RequestType.GET, null, response =>
        {
            var catalogos = response["objetoGenerico"];
            // Each catalog list is replaced wholesale from its key inside objetoGenerico.
            DataManager.Instance.categorias = Leer<List<Categoria>>(catalogos["categorias"]);
            DataManager.Instance.marcas = Leer<List<Marca>>(catalogos["marcas"]);
            DataManager.Instance.origenes = Leer<List<Origen>>(catalogos["origenes"]);
            DataManager.Instance.sucursales = Leer<List<Sucursal>>(catalogos["sucursales"]);
            DataManager.Instance.plazas = Leer<List<Plaza>>(catalogos["plazas"]);
            DataManager.Instance.tiposServicios = Leer<List<TipoServicio>>(catalogos["tiposServicios"]);
            RespuestaCatalogos.Raise();
        });
    }

    /// <summary>
    /// Nothing is sent until the caller starts the returned enumerator, for example with
    /// StartCoroutine.
    /// </summary>
    public IEnumerator ConsultarHistorialCreditoRoutine(int idCredito)
    {
        var model = new IdCreditoViewModel { IdCredito = idCredito };
        return EnviarSolicitud(HISTORIAL_CREDITO, RequestType.POST, model, response =>
        {
            DataManager.Instance.HistorialCredito = Leer<List<HistorialCreditoResult>>(response["objetoGenerico"]);
            RespuestaHistorialCredito.Raise();
        });
    }

    public void ListarProductosNegocio(int idSucursal)
    {
        var model = new IdSucursalViewModel { IdSucursal = idSucursal };
        StartCoroutine(EnviarSolicitud(LISTAR_PRODUCTOS_NEGOCIO, RequestType.POST, model, response =>
        {
            DataManager.Instance.productosVenta = Leer<List<ProductoResultado>>(response["objetoGenerico"]);
            RespuestaProductos.Raise();
        }));
    }

    public void ObtenerUltimosNegocios(NegociosPorSucursalYProductosViewModel model)
    {
        StartCoroutine(EnviarSolicitud(OBTENER_ULTIMOS_NEGOCIOS, RequestType.POST, model, response =>
        {
            DataManager.Instance.negociosConsultados = Leer<List<NegocioFacturaCargaViewModel>>(response["objetoGenerico"]);
            RespuestaNegocios.Raise();
        }));
    }

    public void CargarNegocioFactura(List<NegocioFacturaCargaViewModel> negocios)
    {
        StartCoroutine(EnviarSolicitud(CARGAR_NEGOCIO_FACTURA, RequestType.POST, negocios, response =>
        {
            Modal.Raise(response["mensaje"]);
            RespuestaCargaNegocioFactura.Raise();
        }));
    }

    /// <summary>
    /// The argument order is (sucursal, mes, anio, caja), unlike TraerRetirosPorMesYCaja, which
    /// takes caja before mes and anio.
    /// </summary>
    public void ObtenerTotalesRecaudadosPorDiaYCaja(int idSucursal, int mes, int anio, int idCaja)
    {
        var model = new TotalesPorMesYCajaViewModel { IdSucursal = idSucursal, Mes = mes, Anio = anio, IdCaja = idCaja };
        StartCoroutine(EnviarSolicitud(TOTALES_POR_DIA_Y_CAJA, RequestType.POST, model, response =>
        {
            DataManager.Instance.importesDelMesPorDia = Leer<List<TotalesRecaudadosPorDiaViewModel>>(response["objetoGenerico"]);
            RespuestaTotalesRecaudados.Raise();
        }));
    }

    public void TraerRetirosPorMesYCaja(int idSucursal, int idCaja, int mes, int anio)
    {
        var model = new TotalesPorMesYCajaViewModel { IdSucursal = idSucursal, IdCaja = idCaja, Mes = mes, Anio = anio };
        StartCoroutine(EnviarSolicitud(RETIROS_POR_MES_Y_CAJA, RequestType.POST, model, response =>
        {
            DataManager.Instance.retirosDelMes = Leer<List<RetiroResultViewModel>>(response["objetoGenerico"]);
            RespuestaRetirosMes.Raise();
        }));
    }

    public void ObtenerDocumentosPorTipoYSucursal(int idSucursal, int idTipoDocumento)
    {
        var model = new DocumentosPorTipoViewModel { IdSucursal = idSucursal, IdTipoDocumento = idTipoDocumento };
        // Both document routes overwrite the same DataManager.documentos and differ only in the
        // event raised, so the most recent reply wins.
        StartCoroutine(SolicitarDocumentos(DOCUMENTOS_POR_TIPO, model, RespuestaDocumentosPorTipo));
    }

    public void ObtenerDocumentosPorTipos(int idSucursal, List<int> tipos)
    {
        var model = new DocumentosPorTiposViewModel { IdSucursal = idSucursal, IdTiposDocumento = tipos };
        StartCoroutine(SolicitarDocumentos(DOCUMENTOS_POR_TIPOS, model, RespuestaDocumentosPorTipos));
    }

    private IEnumerator SolicitarDocumentos(string ruta, object model, GameEventSO respuesta)
    {
        return EnviarSolicitud(ruta, RequestType.POST, model, response =>
        {
            DataManager.Instance.documentos = Leer<List<Documento>>(response["objetoGenerico"]);
            respuesta.Raise();
        });
    }

    public void AnularPago(int numeroDocumento, string motivo)
    {
        var model = new AnularPagoViewModel { NumeroDocumento = numeroDocumento, Motivo = motivo };
        StartCoroutine(EnviarSolicitud(ANULAR_PAGO, RequestType.POST, model, response =>
        {
            Modal.Raise(response["mensaje"]);
            RespuestaAnularPago.Raise();
        }));
    }

    /// <summary>
    /// Insert or replace by Id. With ids [1, 2], a reply with Id 2 replaces index 1, while Id 3 is
    /// appended.
    /// </summary>
    public void AltaTipoServicio(AltaModificarTipoServicioViewModel model)
    {
        StartCoroutine(EnviarSolicitud(ALTA_TIPO_SERVICIO, RequestType.POST, model, response =>
        {
            TipoServicio tipo = Leer<TipoServicio>(response["objetoGenerico"]);
            int indice = DataManager.Instance.tiposServicios.FindIndex(t => t.Id == tipo.Id);
            if (indice >= 0) DataManager.Instance.tiposServicios[indice] = tipo;
            else DataManager.Instance.tiposServicios.Add(tipo);
            Modal.Raise(response["mensaje"]);
            RespuestaTipoServicio.Raise();
        }));
    }
}
