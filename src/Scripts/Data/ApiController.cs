/*
 * Talks to a REST backend about clients, companies and store credit, using Unity coroutines built
 * on UnityWebRequest. Each public void entry point starts a coroutine on this MonoBehaviour. The
 * coroutine joins DEFAULT_API with a route constant, sends a request built by CreateRequestData,
 * waits for the reply and parses the body with SimpleJSON. Most replies are read as an object
 * whose "success" flag chooses between showing "error" and reading "mensaje" or "objetoGenerico".
 * Stored results go into fields and lists on DataManager, which the lookups reset before parsing.
 * Callers learn the outcome through raised events such as OffCargaScreen, Modal and the Respuesta
 * ones, so listeners should read DataManager only after the matching event fires.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using System.Collections.Generic;
using System.Globalization;

public partial class ApiController : MonoBehaviour
{

    #region Rest

    /// <summary>
    /// Looks up one client by RUT. It posts a CredencialesCliente body and, on success, builds a
    /// Cliente from objetoGenerico into DataManager.Instance.clienteConsultado. The caller gets
    /// control back at the first yield, so the result exists only once RespuestaConsultaCliente has
    /// been raised.
    /// </summary>
    public IEnumerator ConsultarClienteAPI(string _rut)
    {
        var ruta = DEFAULT_API + CONSULTA_CLIENTE;

        CredencialesCliente credenciales = new CredencialesCliente
        {
            rut = _rut
        };

        // CreateRequestData builds the request from the route, the verb and the body object. The
        // request belongs to this coroutine and is disposed on each exit below.
        UnityWebRequest ClientesRequest = CreateRequestData(ruta, RequestType.POST, credenciales);

        // Suspends until the request completes. The body is read afterwards whatever the HTTP
        // status, and the JSON success flag alone decides the outcome.
        yield return ClientesRequest.SendWebRequest();


        string Clientes = ClientesRequest.downloadHandler.text;

        // Cleared before parsing so a failed lookup never leaves the previous client in place.
        // RespuestaConsultaCliente carries either the error or the mensaje text, so its listeners
        // can tell success from failure by whether this field is null.
        DataManager.Instance.clienteConsultado = null;
        try
        {
            // A body that is not a JSON object, for example an array or an unparseable reply, ends
            // in the outer catch. That catch shows only the exception message and does not log it.
            var N = (JSONObject)JSON.Parse(Clientes);

            // A missing success field reads as false through SimpleJSON's AsBool, so it also takes
            // this path. The request is disposed here before yield break because the Dispose at
            // the end of the method is not reached from this branch.
            if (!N["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(N["error"]);
                ClientesRequest.Dispose();
                yield break;
            }

            // This inner try separates mapping errors from parse errors. Only this catch also
            // writes the whole exception to the log before showing the modal.
            try
            {
                // Every field comes from the objetoGenerico node. estado and posee_credito go
                // through AsBool, and the rest rely on JSONNode's implicit conversions.
                Cliente nuevo = new Cliente
                {
                    id = N["objetoGenerico"]["id"],
                    id_rut = N["objetoGenerico"]["id_rut"],
                    nombre = N["objetoGenerico"]["nombre"],
                    fecha_alta = N["objetoGenerico"]["fecha_alta"],
                    fecha_baja = N["objetoGenerico"]["fecha_baja"],
                    estado = N["objetoGenerico"]["estado"].AsBool,
                    posee_credito = N["objetoGenerico"]["posee_credito"].AsBool,
                    id_credito = N["objetoGenerico"]["id_credito"],
                    id_tipoCliente = N["objetoGenerico"]["id_tipoCliente"],
                    email = N["objetoGenerico"]["email"],
                    telefono_principal = N["objetoGenerico"]["telefono_principal"],
                    id_direccion = N["objetoGenerico"]["id_direccion"],
                    id_contacto = N["objetoGenerico"]["id_contacto"]
                };

                // Stored before the events are raised, so their handlers already see the new
                // client.
                DataManager.Instance.clienteConsultado = nuevo;

                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(N["mensaje"]);


            }
            catch (Exception e)
            {
                Debug.Log("Error " + e);
                OffCargaScreen.Raise();
                Modal.Raise(" Error : " + e.Message);
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        // Reached after the success path and after either catch, so the request is released on
        // every path that does not leave early.
        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Returns at once after starting the person lookup. Because the coroutine runs on this
    /// MonoBehaviour, it stops if its GameObject is deactivated or destroyed before the reply
    /// arrives.
    /// </summary>
    public void ConsultarDatosPersona(string rut)
    {
        StartCoroutine(ConsultarDataPersonaAPI(rut));
    }


    /// <summary>
    /// Same pattern as ConsultarDatosPersona, for a company RUT. The log line only marks that the
    /// call was made.
    /// </summary>
    public void ConsultarDatosEmpresa(string rut)
    {
        Debug.Log("ConsultarDatosEmpresa");
        StartCoroutine(ConsultarDataEmpresaAPI(rut));
    }


    /// <summary>
    /// Company lookup with the same request and failure handling as ConsultarClienteAPI. It maps
    /// the flat objetoGenerico into an Empresa with nested Direccion and Contacto and stores it in
    /// EmpresaConsultada. It then raises RespuestaDatosEmpresa after the shared
    /// RespuestaConsultaCliente.
    /// </summary>
    public IEnumerator ConsultarDataEmpresaAPI(string _rut)
    {
        var ruta = DEFAULT_API + DATA_EMPRESA;

        CredencialesCliente credenciales = new CredencialesCliente
        {
            rut = _rut
        };

        UnityWebRequest ClientesRequest = CreateRequestData(ruta, RequestType.POST, credenciales);

        yield return ClientesRequest.SendWebRequest();


        string Clientes = ClientesRequest.downloadHandler.text;

        // Reset first, as with clienteConsultado, so a failed call leaves this null instead of
        // holding the last company.
        DataManager.Instance.EmpresaConsultada = null;

        try
        {
            var N = (JSONObject)JSON.Parse(Clientes);

            if (!N["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(N["error"]);
                ClientesRequest.Dispose();
                yield break;
            }

            try
            {
                // The server sends the address and contact fields at the top level of
                // objetoGenerico, and they are regrouped here into Direccion and Contacto.
                // rut_empresa is read from the id_rut key.
                Empresa nuevoCliente = new Empresa
                {
                    rut_empresa = N["objetoGenerico"]["id_rut"],
                    razon_social = N["objetoGenerico"]["razon_social"],
                    giro = N["objetoGenerico"]["giro"],
                    direccion = new Direccion
                    {
                        direccion = N["objetoGenerico"]["direccion"],
                        comuna = N["objetoGenerico"]["comuna"],
                        ciudad = N["objetoGenerico"]["ciudad"],
                    },
                    contacto = new Contacto
                    {
                        telefono_principal = N["objetoGenerico"]["telefono_principal"],
                        telefono_secundario = N["objetoGenerico"]["telefono_secundario"],
                        email = N["objetoGenerico"]["email"],
                    }
                };

                DataManager.Instance.EmpresaConsultada = nuevoCliente;

                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(N["mensaje"]);
                // Raised last, after the generic message, so listeners that fill company forms run
                // once EmpresaConsultada is set.
                RespuestaDatosEmpresa.Raise();

            }
            catch (Exception e)
            {
                Debug.Log("Error " + e);
                OffCargaScreen.Raise();
                Modal.Raise(" Error : " + e.Message);
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Starts the coroutine that posts the given ClienteParticular unchanged, and returns before
    /// any reply.
    /// </summary>
    public void AltaClienteParticular(ClienteParticular cp)
    {
        StartCoroutine(AltaOModificacionClienteParticularAPI(cp));
    }
    /// <summary>
    /// Company counterpart of AltaClienteParticular. It starts the coroutine that posts the
    /// ClienteEmpresa unchanged.
    /// </summary>
    public void AltaClienteEmpresa(ClienteEmpresa ce)
    {
        StartCoroutine(AltaOModificacionClienteEmpresaAPI(ce));
    }

    /// <summary>
    /// Posts the ClienteEmpresa object itself as the body and stores nothing locally. The outcome
    /// reaches the user only through Modal. AltaClientesExitosa is raised after a successful reply.
    /// </summary>
    public IEnumerator AltaOModificacionClienteEmpresaAPI(ClienteEmpresa ce)
    {
        var ruta = DEFAULT_API + ALTA_CLIENTE_EMPRESA;

        UnityWebRequest ClientesRequest = CreateRequestData(ruta, RequestType.POST, ce);

        yield return ClientesRequest.SendWebRequest();

        string Clientes = ClientesRequest.downloadHandler.text;


        try
        {
            var N = (JSONObject)JSON.Parse(Clientes);

            // On a reported failure, the server's error text is shown as it arrives and
            // AltaClientesExitosa is not raised.
            if (!N["success"].AsBool)
            {
                Modal.Raise(N["error"]);
                ClientesRequest.Dispose();
                yield break;
            }

            Modal.Raise(N["mensaje"]);
            // Raised only on success, after the server message, so listeners can react to a
            // completed save.
            AltaClientesExitosa.Raise();

        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Same flow as AltaOModificacionClienteEmpresaAPI, for a ClienteParticular sent to
    /// ALTA_CLIENTE_PERSONA. Both raise the same AltaClientesExitosa event, so its listeners cannot
    /// tell from the event which kind of client was saved.
    /// </summary>
    public IEnumerator AltaOModificacionClienteParticularAPI(ClienteParticular cp)
    {
        var ruta = DEFAULT_API + ALTA_CLIENTE_PERSONA;

        UnityWebRequest ClientesRequest = CreateRequestData(ruta, RequestType.POST, cp);

        yield return ClientesRequest.SendWebRequest();

        string Clientes = ClientesRequest.downloadHandler.text;


        try
        {
            var N = (JSONObject)JSON.Parse(Clientes);

            if (!N["success"].AsBool)
            {
                Modal.Raise(N["error"]);
                ClientesRequest.Dispose();
                yield break;
            }

            Modal.Raise(N["mensaje"]);
            AltaClientesExitosa.Raise();

        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }

        ClientesRequest.Dispose();
    }


    /// <summary>
    /// Helper that sends a GET with no body to any route under DEFAULT_API and logs the reply. It
    /// expects the reply to be a JSON array. An object reply makes the cast throw, and then only
    /// the exception is logged. Nothing is stored or raised.
    /// </summary>
    public IEnumerator TestURI(string route)
    {
        var ruta = DEFAULT_API + route;

        UnityWebRequest ClientesRequest = CreateRequestData(ruta, RequestType.GET, null);

        yield return ClientesRequest.SendWebRequest();

        try
        {
            var N = (JSONArray)JSON.Parse(ClientesRequest.downloadHandler.text);
            Debug.Log(N);
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e);
        }

        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Person lookup by RUT. It mirrors ConsultarClienteAPI but fills a DatosParticular, including
    /// address and contact fields, and raises RespuestaDatosPersona after the shared
    /// RespuestaConsultaCliente.
    /// </summary>
    public IEnumerator ConsultarDataPersonaAPI(string _rut)
    {
        var ruta = DEFAULT_API + DATA_PERSONA;

        CredencialesCliente credenciales = new CredencialesCliente
        {
            rut = _rut
        };

        UnityWebRequest ClientesRequest = CreateRequestData(ruta, RequestType.POST, credenciales);

        yield return ClientesRequest.SendWebRequest();


        string Clientes = ClientesRequest.downloadHandler.text;

        // ParticularConsultado is reached through the DataManager type and not through Instance,
        // so it is a static member. Like the other lookup results, it is cleared before parsing.
        DataManager.ParticularConsultado = null;

        try
        {
            var N = (JSONObject)JSON.Parse(Clientes);

            if (!N["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(N["error"]);
                ClientesRequest.Dispose();
                yield break;
            }

            try
            {
                DatosParticular nuevoCliente = new DatosParticular
                {
                    id_rut = N["objetoGenerico"]["id_rut"],
                    nombre = N["objetoGenerico"]["nombre"],
                    fecha_nacimiento = N["objetoGenerico"]["fecha_nacimiento"],
                    direccion = N["objetoGenerico"]["direccion"],
                    comuna = N["objetoGenerico"]["comuna"],
                    ciudad = N["objetoGenerico"]["ciudad"],
                    telefono_principal = N["objetoGenerico"]["telefono_principal"],
                    telefono_secundario = N["objetoGenerico"]["telefono_secundario"],
                    email = N["objetoGenerico"]["email"]
                };

                DataManager.ParticularConsultado = nuevoCliente;

                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(N["mensaje"]);
                RespuestaDatosPersona.Raise();


            }
            catch (Exception e)
            {
                // Unlike the other lookups, both catches here pass the whole exception text,
                // including its stack trace, to Modal instead of only e.Message.
                Debug.Log("Error " + e);
                OffCargaScreen.Raise();
                Modal.Raise("Error " + e);
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }

        ClientesRequest.Dispose();
    }
    #endregion

    /// <summary>
    /// Packs the optional branch id and the day into the view model unchanged and starts the
    /// request. It returns before any reply.
    /// </summary>
    public void ObtenerAbonosCreditoPorDia(int? idSucursal, DateTime fecha)
    {
        var model = new ObtenerAbonosCreditoPorDiaViewModel
        {
            IdSucursal = idSucursal,
            FechaDia = fecha
        };

        StartCoroutine(ObtenerAbonosCreditoPorDiaAPI(model));
    }

    /// <summary>
    /// Fetches the credit payments for one day, replaces DataManager.Instance.AbonosCredito with
    /// them and raises RespuestaAbonosCreditoDia. The month query fills the same list, so the list
    /// holds whichever reply was processed last.
    /// </summary>
    private IEnumerator ObtenerAbonosCreditoPorDiaAPI(ObtenerAbonosCreditoPorDiaViewModel model)
    {
        var ruta = DEFAULT_API + OBTENER_ABONOS_DIA;
        UnityWebRequest request = CreateRequestData(ruta, RequestType.POST, model);

        yield return request.SendWebRequest();

        string responseText = request.downloadHandler.text;

        try
        {
            var response = (JSONObject)JSON.Parse(responseText);

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(response["error"]);
                request.Dispose();
                yield break;
            }

            // objetoGenerico has to be an array here. Each element is mapped to one
            // HistorialCreditoResult, in the order received.
            var resultadosArray = response["objetoGenerico"].AsArray;

            // Cleared only after success is confirmed. A reported failure keeps the previous
            // results, while an exception during mapping leaves only the items added before it.
            DataManager.Instance.AbonosCredito.Clear();

            foreach (var item in resultadosArray)
            {
                var json = item.Value;

                // Monto is parsed with the invariant culture, so "1500.75" gives 1500.75m on any
                // device locale, while fecha goes through DateTime.Parse with the current culture.
                // An idDocumento that is missing or empty becomes null and otherwise goes through
                // AsInt. A monto that is not a number throws and sends the whole call to the
                // catch.
                HistorialCreditoResult resultado = new HistorialCreditoResult
                {
                    Id = json["id"].AsInt,
                    Fecha = DateTime.Parse(json["fecha"]),
                    Monto = decimal.Parse(json["monto"], CultureInfo.InvariantCulture),
                    IdDocumento = !string.IsNullOrEmpty(json["idDocumento"]) ? json["idDocumento"].AsInt : (int?)null,
                    Comentario = json["comentario"],
                    IdCredito = json["idCredito"].AsInt,
                    IdSucursal = json["idSucursal"].AsInt,
                    SucursalNombre = json["nombreSucursal"],
                    IdCajero = json["idCajero"].AsInt,
                    CajeroNombre = json["nombreCajero"],
                    RutCliente = json["rutCliente"],
                    NombreCliente = json["nombreCliente"]
                };

                DataManager.Instance.AbonosCredito.Add(resultado);
            }

            // The results event and the loading-screen close come only after the whole array has
            // mapped without error.
            RespuestaAbonosCreditoDia.Raise();
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            Debug.Log("Error al procesar abonos por día: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar abonos por día: " + e.Message);
        }

        request.Dispose();
    }

    /// <summary>
    /// Month counterpart of ObtenerAbonosCreditoPorDia. It packs the branch, month and year into
    /// the model unchanged, with no range check on mes or anio here.
    /// </summary>
    public void ObtenerAbonosCreditoPorMes(int? idSucursal, int mes, int anio)
    {
        var model = new ObtenerAbonosCreditoPorMesViewModel
        {
            IdSucursal = idSucursal,
            Mes = mes,
            Anio = anio
        };

        StartCoroutine(ObtenerAbonosCreditoPorMesAPI(model));
    }

    /// <summary>
    /// Uses the same parsing as the day query against OBTENER_ABONOS_MES and fills the same
    /// AbonosCredito list, but raises RespuestaAbonosCreditoMes. Listeners therefore tell the two
    /// apart by event, not by list.
    /// </summary>
    private IEnumerator ObtenerAbonosCreditoPorMesAPI(ObtenerAbonosCreditoPorMesViewModel model)
    {
        var ruta = DEFAULT_API + OBTENER_ABONOS_MES;
        UnityWebRequest request = CreateRequestData(ruta, RequestType.POST, model);

        yield return request.SendWebRequest();

        string responseText = request.downloadHandler.text;

        try
        {
            var response = (JSONObject)JSON.Parse(responseText);

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(response["error"]);
                request.Dispose();
                yield break;
            }

            var resultadosArray = response["objetoGenerico"].AsArray;

            DataManager.Instance.AbonosCredito.Clear();

            foreach (var item in resultadosArray)
            {
                var json = item.Value;

                // This mapping is identical to the one in the day query. A change to
                // HistorialCreditoResult or to the server's field names has to be made in both
                // places.
                HistorialCreditoResult resultado = new HistorialCreditoResult
                {
                    Id = json["id"].AsInt,
                    Fecha = DateTime.Parse(json["fecha"]),
                    Monto = decimal.Parse(json["monto"], CultureInfo.InvariantCulture),
                    IdDocumento = !string.IsNullOrEmpty(json["idDocumento"]) ? json["idDocumento"].AsInt : (int?)null,
                    Comentario = json["comentario"],
                    IdCredito = json["idCredito"].AsInt,
                    IdSucursal = json["idSucursal"].AsInt,
                    SucursalNombre = json["nombreSucursal"],
                    IdCajero = json["idCajero"].AsInt,
                    CajeroNombre = json["nombreCajero"],
                    RutCliente = json["rutCliente"],
                    NombreCliente = json["nombreCliente"]
                };

                DataManager.Instance.AbonosCredito.Add(resultado);
            }

            RespuestaAbonosCreditoMes.Raise();
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            Debug.Log("Error al procesar abonos por mes: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar abonos por mes: " + e.Message);
        }

        request.Dispose();
    }

    /// <summary>
    /// Starts the payment coroutine with the caller's model, which is sent unchanged.
    /// </summary>
    public void AbonarCupoCredito(AbonarCupoCreditoViewModel model)
    {
        StartCoroutine(AbonarCupoCreditoAPI(model));
    }

    /// <summary>
    /// Posts a payment against a credit limit and stores nothing locally. On success it shows the
    /// server's mensaje and then raises RespuestaAbonarCupoCredito, so listeners that need fresh
    /// credit data must request it themselves.
    /// </summary>
    private IEnumerator AbonarCupoCreditoAPI(AbonarCupoCreditoViewModel model)
    {
        var ruta = DEFAULT_API + ABONAR_CUPO_CREDITO;
        UnityWebRequest request = CreateRequestData(ruta, RequestType.POST, model);

        yield return request.SendWebRequest();

        string responseText = request.downloadHandler.text;

        try
        {
            var response = (JSONObject)JSON.Parse(responseText);

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(response["error"]);
                request.Dispose();
                yield break;
            }

            OffCargaScreen.Raise();
            Modal.Raise(response["mensaje"]);
            RespuestaAbonarCupoCredito.Raise();
        }
        catch (Exception e)
        {
            Debug.Log("Error al abonar cupo: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar abono: " + e.Message);
        }

        request.Dispose();
    }

    /// <summary>
    /// Starts the debtor query for one branch. Here idSucursal is a plain int, unlike the nullable
    /// filter of the payment queries.
    /// </summary>
    public void ConsultarClientesConDeudaPorSucursal(int idSucursal)
    {
        StartCoroutine(ConsultarClientesConDeudaPorSucursalAPI(idSucursal));
    }

    /// <summary>
    /// Wraps the branch id in IdSucursalViewModel and posts it. It replaces
    /// DataManager.Instance.ClientesConDeuda with one ClienteDeudorCreditoViewModel per array
    /// element, then raises RespuestaClientesConDeuda.
    /// </summary>
    private IEnumerator ConsultarClientesConDeudaPorSucursalAPI(int idSucursal)
    {
        var ruta = DEFAULT_API + OBTENER_CLIENTES_CON_DEUDA_POR_SUCURSAL;

        var model = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest request = CreateRequestData(ruta, RequestType.POST, model);

        yield return request.SendWebRequest();

        string responseText = request.downloadHandler.text;

        try
        {
            var response = (JSONObject)JSON.Parse(responseText);

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(response["error"]);
                request.Dispose();
                yield break;
            }

            var resultadosArray = response["objetoGenerico"].AsArray;

            // Cleared only after a successful reply, as with AbonosCredito, so a reported failure
            // keeps the earlier list.
            DataManager.Instance.ClientesConDeuda.Clear();

            foreach (var item in resultadosArray)
            {
                var json = item.Value;

                // cupoUtilizado and montoUltimoUso use invariant decimal parsing and throw on a
                // missing or non-numeric value, which sends the whole list into the catch. Unlike
                // in the payment lists, idDocumento goes straight through AsInt, so an absent
                // value reads as 0.
                ClienteDeudorCreditoViewModel cliente = new ClienteDeudorCreditoViewModel
                {
                    idCliente = json["idCliente"].AsInt,
                    rutCliente = json["rutCliente"],
                    nombreCliente = json["nombreCliente"],
                    idCredito = json["idCredito"].AsInt,
                    cupoUtilizado = decimal.Parse(json["cupoUtilizado"], CultureInfo.InvariantCulture),
                    fechaUltimoUso = DateTime.Parse(json["fechaUltimoUso"]),
                    montoUltimoUso = decimal.Parse(json["montoUltimoUso"], CultureInfo.InvariantCulture),
                    idDocumento = json["idDocumento"].AsInt,
                    idCajero = json["idCajero"].AsInt,
                    nombreCajero = json["nombreCajero"],
                    idSucursal = json["idSucursal"].AsInt,
                    nombreSucursal = json["nombreSucursal"],
                    diasDesdeUltimoUso = json["diasDesdeUltimoUso"].AsInt
                };

                DataManager.Instance.ClientesConDeuda.Add(cliente);
            }

            OffCargaScreen.Raise();
            RespuestaClientesConDeuda.Raise();
        }
        catch (Exception e)
        {
            Debug.Log("Error al procesar clientes con deuda: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar clientes con deuda: " + e.Message);
        }

        request.Dispose();
    }

    /// <summary>
    /// Starts the credit-limit update with the caller's model, which is sent unchanged.
    /// </summary>
    public void ActualizarCupoCredito(ActualizarCupoCreditoViewModel model)
    {
        StartCoroutine(ActualizarCupoCreditoAPI(model));
    }

    /// <summary>
    /// Posts the new credit limit. On success it shows the server's mensaje and raises
    /// RespuestaActualizarCupoCredito. No local copy of the credit is updated here.
    /// </summary>
    private IEnumerator ActualizarCupoCreditoAPI(ActualizarCupoCreditoViewModel model)
    {

        var ruta = DEFAULT_API + ACTUALIZAR_CUPO_CREDITO;
        UnityWebRequest request = CreateRequestData(ruta, RequestType.POST, model);

        yield return request.SendWebRequest();

        string responseText = request.downloadHandler.text;

        try
        {
            var response = (JSONObject)JSON.Parse(responseText);

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(response["error"]);
                request.Dispose();
                yield break;
            }

            OffCargaScreen.Raise();
            Modal.Raise(response["mensaje"]);
            RespuestaActualizarCupoCredito.Raise();

        }
        catch (Exception e)
        {
            Debug.Log("Error al procesar respuesta cupo crédito: " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar respuesta: " + e.Message);
        }

        request.Dispose();
    }

    /// <summary>
    /// Starts the change to a client's credit flag, sending the cashier and branch ids along with
    /// it.
    /// </summary>
    public void ActualizarEstadoCreditoCliente(int idCliente, bool poseeCredito, int idCajero, int idSucursal)
    {
        StartCoroutine(ActualizarEstadoCreditoClienteAPI(idCliente, poseeCredito, idCajero, idSucursal));
    }

    /// <summary>
    /// Sets whether a client has credit and reads back the updated client. The result replaces
    /// DataManager.Instance.clienteConsultado, the same field ConsultarClienteAPI fills, before
    /// RespuestaActualizarEstadoCreditoCliente is raised.
    /// </summary>
    public IEnumerator ActualizarEstadoCreditoClienteAPI(int idCliente, bool poseeCredito, int idCajero, int idSucursal)
    {
        var ruta = DEFAULT_API + ACTUALIZAR_ESTADO_CLIENTE;
        var model = new ActualizarEstadoCreditoClienteViewModel
        {
            IdCliente = idCliente,
            PoseeCredito = poseeCredito,
            IdCajero = idCajero,
            IdSucursal = idSucursal
        };

        UnityWebRequest request = CreateRequestData(ruta, RequestType.POST, model);

        yield return request.SendWebRequest();

        string responseText = request.downloadHandler.text;

        // Cleared before the reply is checked, so after any failure the client that was looked up
        // earlier is gone. Screens that show it should expect null after a failed update.
        DataManager.Instance.clienteConsultado = null;
        try
        {
            var response = (JSONObject)JSON.Parse(responseText);

            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(response["error"]);
                request.Dispose();
                yield break;
            }

            try
            {
                // Unlike ConsultarClienteAPI, dates are parsed here. fecha_alta must be a
                // parseable date or the inner catch runs, and an empty or missing fecha_baja
                // becomes null.
                Cliente nuevo = new Cliente
                {
                    id = response["objetoGenerico"]["id"],
                    id_rut = response["objetoGenerico"]["id_rut"],
                    nombre = response["objetoGenerico"]["nombre"],
                    fecha_alta = DateTime.Parse(response["objetoGenerico"]["fecha_alta"]),
                    fecha_baja = !string.IsNullOrEmpty(response["objetoGenerico"]["fecha_baja"])
                                 ? DateTime.Parse(response["objetoGenerico"]["fecha_baja"])
                                 : (DateTime?)null,
                    estado = response["objetoGenerico"]["estado"].AsBool,
                    posee_credito = response["objetoGenerico"]["posee_credito"].AsBool,
                    id_credito = response["objetoGenerico"]["id_credito"],
                    id_tipoCliente = response["objetoGenerico"]["id_tipoCliente"],
                    email = response["objetoGenerico"]["email"],
                    telefono_principal = response["objetoGenerico"]["telefono_principal"],
                    id_direccion = response["objetoGenerico"]["id_direccion"],
                    id_contacto = response["objetoGenerico"]["id_contacto"]
                };

                DataManager.Instance.clienteConsultado = nuevo;

                OffCargaScreen.Raise();
                RespuestaActualizarEstadoCreditoCliente.Raise();
            }
            catch (Exception e)
            {
                Debug.Log("Error al deserializar cliente actualizado: " + e);
                OffCargaScreen.Raise();
                Modal.Raise("Error al procesar cliente actualizado: " + e.Message);
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error general: " + e.Message);
        }

        request.Dispose();
    }

    /// <summary>
    /// Starts the credit lookup for a RUT, which is sent as RutPersona.
    /// </summary>
    public void ConsultarCreditoPorRut(string rut)
    {
        StartCoroutine(ConsultarCreditoPorRutAPI(rut));
    }

    /// <summary>
    /// Loads the credit record for the given RUT into DataManager.Instance.CreditoClienteConsultado
    /// and raises RespuestaCreditoCliente. A server failure or an absent objetoGenerico shows a
    /// modal and leaves that field null.
    /// </summary>
    private IEnumerator ConsultarCreditoPorRutAPI(string rut)
    {

        var ruta = DEFAULT_API + CONSULTAR_CREDITO_CLIENTE;

        var model = new ObtenerCreditoPorRutViewModel()
        {
            RutPersona = rut
        };

        UnityWebRequest creditoRequest = CreateRequestData(ruta, RequestType.POST, model);

        yield return creditoRequest.SendWebRequest();

        string creditoResponse = creditoRequest.downloadHandler.text;
        var response = JSON.Parse(creditoResponse);

        DataManager.Instance.CreditoClienteConsultado = null;

        try
        {
            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(response["error"]);
                creditoRequest.Dispose();
                yield break;
            }

            var objetoGenerico = response["objetoGenerico"];
            // In SimpleJSON, a missing key and a JSON null both compare equal to null. Both cases
            // therefore take this not-found path instead of failing during mapping.
            if (objetoGenerico == null)
            {

                OffCargaScreen.Raise();
                Modal.Raise("Crédito no encontrado");
                creditoRequest.Dispose();
                yield break;
            }

            // Decimals use the invariant culture: a cupo of "250000.00" reads as 250000.00m. A
            // missing cupo, cupoUtilizado or vencimientoPeriodo gives an empty Value,
            // decimal.Parse throws, and the catch runs. clienteFechaAlta is required, while each
            // of the other dates and interez becomes null when empty.
            CreditoCliente nuevoCliente = new CreditoCliente
            {
                RutPersona = objetoGenerico["rutPersona"].Value,
                NombreCompleto = objetoGenerico["nombreCompleto"].Value,
                IdCliente = objetoGenerico["idCliente"].AsInt,
                ClienteFechaAlta = DateTime.Parse(objetoGenerico["clienteFechaAlta"].Value),
                ClienteFechaBaja = !string.IsNullOrEmpty(objetoGenerico["clienteFechaBaja"].Value)
                                 ? DateTime.Parse(objetoGenerico["clienteFechaBaja"].Value)
                                 : (DateTime?)null,
                ClienteEstado = objetoGenerico["clienteEstado"].AsBool,
                ClientePoseeCredito = objetoGenerico["clientePoseeCredito"].AsBool,
                ClienteIdTipoCliente = objetoGenerico["clienteIdTipoCliente"].AsInt,
                IdCredito = objetoGenerico["idCredito"].AsInt,
                Cupo = decimal.Parse(objetoGenerico["cupo"].Value, CultureInfo.InvariantCulture),
                CupoUtilizado = decimal.Parse(objetoGenerico["cupoUtilizado"].Value, CultureInfo.InvariantCulture),
                VencimientoPeriodo = decimal.Parse(objetoGenerico["vencimientoPeriodo"].Value, CultureInfo.InvariantCulture),
                CreditoFechaAlta = !string.IsNullOrEmpty(objetoGenerico["creditoFechaAlta"].Value)
                                 ? DateTime.Parse(objetoGenerico["creditoFechaAlta"].Value)
                                 : (DateTime?)null,
                CreditoFechaBaja = !string.IsNullOrEmpty(objetoGenerico["creditoFechaBaja"].Value)
                                 ? DateTime.Parse(objetoGenerico["creditoFechaBaja"].Value)
                                 : (DateTime?)null,
                CreditoFechaModificacion = !string.IsNullOrEmpty(objetoGenerico["creditoFechaModificacion"].Value)
                                 ? DateTime.Parse(objetoGenerico["creditoFechaModificacion"].Value)
                                 : (DateTime?)null,
                DiaPago = objetoGenerico["diaPago"].AsInt,
                Interez = !string.IsNullOrEmpty(objetoGenerico["interez"].Value) ? float.Parse(objetoGenerico["interez"].Value, CultureInfo.InvariantCulture) : (float?)null
            };

            DataManager.Instance.CreditoClienteConsultado = nuevoCliente;

            OffCargaScreen.Raise();
            RespuestaCreditoCliente.Raise();

        }
        catch (Exception e)
        {

            Debug.Log("Error " + e);

            OffCargaScreen.Raise();
            Modal.Raise("Error al procesar crédito: " + e.Message);
        }

        creditoRequest.Dispose();

    }

    /// <summary>
    /// Starts ConsultarHistorialCreditoRoutine for the given credit id. Like the other wrappers, it
    /// returns at once, before any reply.
    /// </summary>
    public void ConsultarHistorialCredito(int idCredito)
    {
        StartCoroutine(ConsultarHistorialCreditoRoutine(idCredito));
    }

}
