using System.Globalization;
using UnityEngine;
using Xunit;
using static Tienda;

// Reporte mensual de caja, clientes, categorías de servicios, TestURI, registro de errores y botones de las filas.
public class ReportesTests
{
    [Fact]
    public void ElReporteDelMesSumaCadaDiaPorTipoDePagoYRestaLosRetiros()
    {
        using var t = new Tienda();
        var mes = t.Abrir<ReporteDelMesCaja>();
        Escribir(mes, "date", "09-2026");
        Hacer(mes.SolicitarListaVentas);

        var filas = Filas<FilaVentaMes>(mes);
        string dia5 = new DateTime(2026, 9, 5).ToString("dd MMM", CultureInfo.GetCultureInfo("es-ES"));
        Assert.Equal(new[] { "1", dia5, "20.000", "5.000", "45.000", "0", "0", "0", "70.000" },
            new[] { filas[0].Numero, filas[0].Fecha, filas[0].TotalEfectivo, filas[0].TotalDebito, filas[0].TotalCredito, filas[0].TotalTranferencias, filas[0].TotalCtaCorriente, filas[0].TotalCheque, filas[0].TotalGeneral }.Select(x => x.text));
        Assert.Equal(("18.000", "18.000"), (filas[1].TotalCheque.text, filas[1].TotalGeneral.text));
        Assert.Equal(2, filas.Count);
        Assert.Equal(new[] { "88.000", "20.000", "5.000", "45.000", "18.000", "5.000", "83.000" },
            new[] { "TotalGeneral", "TotalEfectivo", "TotalDebito", "TotalCredito", "TotalCheque", "TotalRetiros", "TotalDiario" }.Select(c => Texto(mes, c)));

        Escribir(mes, "date", "08-2026");
        Hacer(mes.SolicitarListaVentas);
        Assert.Equal("0 Ventas encontradas.", Texto(mes, "OutConsultaText"));
        Assert.Empty(Filas<FilaVentaMes>(mes));
    }

    [Fact]
    public void ClientesSeConsultanYSeDanDeAlta()
    {
        using var t = new Tienda();
        var api = t.Get<ApiController>();
        var respuestas = new List<string>();
        api.RespuestaConsultaCliente.OnEventRaised += respuestas.Add;

        Hacer(() => api.StartCoroutine(api.ConsultarClienteAPI("9.999.999-9")));
        Assert.Equal("No existe cliente con RUT 9.999.999-9.", respuestas.Last());

        Hacer(() => api.AltaClienteParticular(new ClienteParticular { rut = "11.111.111-1", nombre = "Juan Pérez", email = "juan@correo.cl", comuna = "Valdivia" }));
        Assert.Equal("Cliente registrado.", t.Modales.Last());
        Hacer(() => api.StartCoroutine(api.ConsultarClienteAPI("11.111.111-1")));
        Assert.Equal(("Juan Pérez", true, (int)tipo_cliente.Particular), (t.Datos.clienteConsultado.nombre, t.Datos.clienteConsultado.estado, t.Datos.clienteConsultado.id_tipoCliente));
        Hacer(() => api.ConsultarDatosPersona("11.111.111-1"));
        Assert.Equal(("juan@correo.cl", "Valdivia"), (DataManager.ParticularConsultado.email, DataManager.ParticularConsultado.comuna));

        Hacer(() => api.AltaClienteEmpresa(new ClienteEmpresa { rut = "76.222.333-4", razon_social = "Repuestos Sur SpA", giro = "Repuestos", ciudad = "Osorno" }));
        Hacer(() => api.ConsultarDatosEmpresa("76.222.333-4"));
        var empresa = t.Datos.EmpresaConsultada;
        Assert.Equal(("76.222.333-4", "Repuestos Sur SpA", "Repuestos", "Osorno"), (empresa.rut_empresa, empresa.razon_social, empresa.giro, empresa.direccion.ciudad));
        Assert.Equal("Datos de empresa encontrados.", respuestas.Last());
    }

    [Fact]
    public void TestUriRegistraLaListaDeLaRuta()
    {
        using var t = new Tienda();
        var api = t.Get<ApiController>();
        Hacer(() => api.StartCoroutine(api.TestURI("api/marcas")));
        Assert.Contains(t.Registros, r => r.tipo == LogType.Log && r.mensaje.Contains("Varta"));
    }

    [Fact]
    public void LasCategoriasDeServiciosSeCreanYSeRenombran()
    {
        using var t = new Tienda();
        var vista = t.Abrir<VistaCategoriaServicios>();
        var dropdown = (TMPro.TMP_Dropdown)Campo(Campo(vista, "CategoriaDropdown"), "dropdown");
        Assert.Equal(new[] { "Seleccione", "Frenos" }, dropdown.options);

        Hacer(vista.AgregarCatServicio);
        Assert.Equal("Revisar los siguientes valores :  Nombre Categoria.", t.Modales.Last());
        Escribir(vista, "NombreCategoriaNueva_field", "Baterías");
        Hacer(vista.AgregarCatServicio);
        Assert.Equal("Categoría creada.", t.Modales.Last());

        Hacer(vista.ModificarCatServicio);
        Assert.Equal("Revisar los siguientes valores :  Debe seleccionar la Categoria a modificar, Nombre Categoria.", t.Modales.Last());
        Hacer(() => dropdown.value = 1);
        Assert.Equal("Frenos", Texto(vista, "NombreModificaCategoria_field"));
        Escribir(vista, "NombreModificaCategoria_field", "Frenos y discos");
        Hacer(vista.ModificarCatServicio);
        Assert.Equal("Categoría modificada.", t.Modales.Last());

        vista.gameObject.SetActive(false);
        t.Abrir<VistaCategoriaServicios>();
        Assert.Equal(new[] { "Seleccione", "Frenos y discos", "Baterías" }, dropdown.options);

        vista.gameObject.SetActive(false);
        t.Datos.tiposServicios = null;   // aún sin tipos de servicio
        t.Abrir<VistaCategoriaServicios>();
        Assert.Equal("No hay Categorias disponibles", Texto(vista, "OutConsultaText"));
        Assert.Equal(new[] { "Seleccione" }, dropdown.options);
    }

    [Fact]
    public void ElRegistroGuardaErroresYExcepcionesPeroNoLogsNiAvisos()
    {
        using var t = new Tienda();
        Debug.Log("mensaje normal");
        Debug.LogWarning("un aviso");
        Debug.LogError("falló la impresora");
        Hacer(() => t.Get<DataManager>().StartCoroutine(Fallar()));

        string log = File.ReadAllText(Path.Combine(t.Carpeta, "crash_log.txt"));
        Assert.StartsWith("== INICIO DE SESIÓN - ", log);
        Assert.Contains("Error: falló la impresora", log);
        Assert.Contains("Exception: InvalidOperationException: corrutina rota", log);
        Assert.DoesNotContain("mensaje normal", log);
        Assert.DoesNotContain("un aviso", log);
    }

    private static System.Collections.IEnumerator Fallar()
    {
        yield return null;
        throw new InvalidOperationException("corrutina rota");
    }

    [Fact]
    public void LosBotonesDeLasFilasLevantanSuEventoConSuIdORut()
    {
        using var t = new Tienda();
        T Fila<T>() where T : Component => (T)Motor.CrearPrefab(typeof(T), t.Escena.Componentes, t.Escena.Evento);
        var (plaza, orden, operador, venta) = (Fila<FilaPlaza>(), Fila<FilaOrdenTrabajo>(), Fila<FilaServicoOperador>(), Fila<FilaVenta>());
        var (rotacion, item, servicio, historial) = (Fila<FilaRotacionStock>(), Fila<FilaVentaItemReporte>(), Fila<FilaServicioVenta>(), Fila<FilaHistorialCredito>());
        var (abono, deuda, producto) = (Fila<FilaAbonoCredito>(), Fila<FilaDeudaCredito>(), Fila<FilaProductoVenta>());
        var vistos = new List<string>();
        foreach (var (nombre, so) in t.Escena.Eventos)
            switch (so)
            {
                case GameEventIntSO e: e.OnEventRaised += id => vistos.Add($"{nombre}:{id}"); break;
                case GameEventStringSO e when nombre == "VistaCredito": e.OnEventRaised += rut => vistos.Add($"{nombre}:{rut}"); break;
            }

        plaza.SetId(1); plaza.ModificarPlaza();
        orden.SetId(2); orden.Editar();
        operador.SetId(3); operador.Ver();
        venta.SetId(4); venta.VerDocumento();
        rotacion.SetId(5); rotacion.VerDocumento(); rotacion.DesabiltiarBotonDeBusqueda();
        item.SetId(6); item.VerDocumento(); item.DesabiltiarBotonDeBusqueda();
        servicio.SetId(7); servicio.AgregarServicio();
        historial.SetIdDocumento(8); historial.VerDocumento();
        abono.SetDocumentoId(9); abono.VerDocumento(); abono.SetRutCliente("5.555.555-5"); abono.VerCreditoCliente();
        deuda.SetDocumentoId(10); deuda.VerDocumento();
        producto.SetId(11); producto.VerVistaDetalle();
        Correr();   // FilaDocumento.Seleccionar: en DocumentosTests (consulta el documento que se anula)

        Assert.Equal(new[] { "modificarPlaza:1", "EditarOrden:2", "VerOT:3", "VerFactura:4", "VerFactura:5", "VerFactura:6", "agregarServico:7",
            "verDocumento:8", "VistaDocumento:9", "VistaCredito:5.555.555-5", "VistaDocumento:10", "VistaDetalle:11" }, vistos);
        Assert.False(rotacion.Ver.interactable);
        Assert.False(item.Ver.interactable);
        Assert.Equal("Carla Núñez", Texto(t.Get<VistaClienteCredito>(), "Nombre"));
    }
}
