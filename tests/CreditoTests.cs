using Xunit;
using static Tienda;

// Crédito de clientes: vista, alta y baja, cupo, abonos y reportes de abonos y deudas.
public class CreditoTests
{
    /// <summary>
    /// Opens the credit view and asks for the credit of the given RUT; later assertions read what
    /// that request left on the view.
    /// </summary>
    private static VistaClienteCredito Consultar(Tienda t, string rut)
    {
        var vista = t.Abrir<VistaClienteCredito>();
        Hacer(() => vista.SolicitarCreditoCliente(rut));
        return vista;
    }

    /// <summary>
    /// Reads the eleven data fields in a fixed order, so a whole credit can be compared against one
    /// array.
    /// </summary>
    private static string[] Datos(VistaClienteCredito v) =>
        new[] { "Estado", "Rut", "Nombre", "ID_Cliente", "Tipo_Cliente", "Fecha_Alta", "Interez", "DiaPago", "CupoTotal", "CupoUtilizado", "CupoDisponible" }
            .Select(c => Texto(v, c)).ToArray();

    [Fact]
    public void LaVistaMuestraElCreditoYSuHistorialOElErrorDelBackEnd()
    {
        using var t = new Tienda();
        var vista = Consultar(t, "5.555.555-5");
        // CupoDisponible is CupoTotal minus CupoUtilizado: 100.000 - 40.000 = 60.000.
        Assert.Equal(new[] { "Activo", "5.555.555-5", "Carla Núñez", "1", "Particular", "01-02-2024", "3", "10", "100.000", "40.000", "60.000" }, Datos(vista));
        // An active credit hides the enable button and shows the disable one; the blocked company
        // in the next test shows the reverse.
        Assert.Equal((false, true), (Visible(vista, "BotonAltaCredito"), Visible(vista, "BotonBajaCredito")));
        var filas = Filas<FilaHistorialCredito>(vista);
        Assert.Equal(new[] { "1", "05-09-2026", "Compra boleta 10", "Local Uno", "Cajera Test", "Compra", "50.000" },
            new[] { filas[0].Numero, filas[0].Fecha, filas[0].Comentario, filas[0].NombreSucursal, filas[0].NombreCajero, filas[0].TipoMovimento, filas[0].Monto }.Select(x => x.text));
        // Only the first movement, a purchase on receipt 10, can open a document; the second row
        // is expected to have none.
        Assert.Equal((true, false), (filas[0].verButton.interactable, filas[1].verButton.interactable));

        Hacer(() => vista.SolicitarCreditoCliente("1-9"));
        Assert.Equal("No existe cliente con RUT 1-9.", t.Modales.Last());

        Hacer(() => vista.SolicitarCreditoCliente("76.000.111-2"));
        // The company's credit comes back blocked with zero interest and no movements, so the
        // history shows its empty-state text and no rows.
        Assert.Equal(("Bloqueado", "Empresa", "0"), (Texto(vista, "Estado"), Texto(vista, "Tipo_Cliente"), Texto(vista, "Interez")));
        Assert.Equal("No hay movimientos de Credito.", Texto(vista, "HistorialCredito_OutText"));
        Assert.Empty(Filas<FilaHistorialCredito>(vista));
    }

    [Fact]
    public void AltaConConfirmacionYBajaCambianElEstado()
    {
        using var t = new Tienda();
        var vista = t.Abrir<VistaClienteCredito>();
        // The company is looked up through the controller before the view's request that takes no
        // argument, so the test never passes that client's RUT to the view.
        Hacer(() => t.Get<ApiController>().StartCoroutine(t.Get<ApiController>().ConsultarClienteAPI("76.000.111-2")));
        Hacer(vista.SolicitarCreditoClienteSeleccionado);
        Assert.Equal(("Bloqueado", true, false), (Texto(vista, "Estado"), Visible(vista, "BotonAltaCredito"), Visible(vista, "BotonBajaCredito")));

        Hacer(vista.SolicitarAltaCredito);
        // Enabling credit waits for the confirmation modal; the test presses Aceptar by invoking
        // its onClick listeners, and the state changes to Activo only after that.
        Hacer(t.Get<ModalConfirmacionUI>().botonAceptar.onClick.Invoke);
        Assert.Equal(("Activo", false, true), (Texto(vista, "Estado"), Visible(vista, "BotonAltaCredito"), Visible(vista, "BotonBajaCredito")));

        // In this flow, disabling takes effect without a confirmation click.
        Hacer(vista.BajaCredito);
        Assert.Equal(("Bloqueado", true), (Texto(vista, "Estado"), Visible(vista, "BotonAltaCredito")));
    }

    [Fact]
    public void ElNuevoCupoSeGuardaYSeVeAlConsultar()
    {
        using var t = new Tienda();
        Hacer(() => t.Get<ApiController>().ActualizarCupoCredito(new ActualizarCupoCreditoViewModel { IdCredito = 1, Cupo = 150000 }));
        Assert.Equal("Cupo actualizado.", t.Modales.Last());
        var vista = Consultar(t, "5.555.555-5");
        // With the quota raised to 150.000 and 40.000 still used, 150.000 - 40.000 = 110.000 is
        // available.
        Assert.Equal(("150.000", "110.000"), (Texto(vista, "CupoTotal"), Texto(vista, "CupoDisponible")));

        Hacer(() => t.Get<ApiController>().ActualizarCupoCredito(new ActualizarCupoCreditoViewModel { IdCredito = 99, Cupo = 1 }));
        // Credit 99 does not exist, so the modal shows the rejection text instead of the success
        // text.
        Assert.Equal("No existe el crédito 99.", t.Modales.Last());

        // En un equipo chileno (coma decimal) los montos con punto del back-end se leen igual.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("es-CL");
        // The amount 150000.4 is shown without decimals as 150.000; if the number were parsed with
        // the es-CL culture, where the point groups thousands, it would read as 1.500.004.
        Hacer(() => t.Get<ApiController>().ActualizarCupoCredito(new ActualizarCupoCreditoViewModel { IdCredito = 1, Cupo = 150000.4m }));
        Assert.Equal("150.000", Texto(Consultar(t, "5.555.555-5"), "CupoTotal"));
    }

    /// <summary>
    /// Each row pairs the comment and amount typed into the form with the exact text of the last
    /// modal, so spacing, commas and accents must match character for character.
    /// </summary>
    [Theory]
    [InlineData("", "", "Revisar los siguientes valores :  Debe ingresar el comprobante y medio de pago,El monto del cupo no es valido.")]
    [InlineData("Efectivo", "abc", "Revisar los siguientes valores : El monto del cupo no es valido.")]
    [InlineData("Efectivo", "1-2", "Revisar los siguientes valores : El monto del cupo no es válido.")]
    [InlineData("Efectivo", "40.001", "Revisar los siguientes valores : El abono no puede superar la deuda actual de $40,000.")]
    [InlineData("Efectivo", "-5", "Revisar los siguientes valores : El monto debe ser mayor que cero.")]
    public void ElAbonoRechazaLoQueElCodigoRevisa(string comentario, string monto, string aviso)
    {
        using var t = new Tienda();
        Consultar(t, "5.555.555-5");
        var abono = t.Abrir<AbonoCreditoCliente>();
        Escribir(abono, "Comentario_field", comentario);
        Escribir(abono, "Abono_field", monto);
        Hacer(abono.Abonar);
        Assert.Equal(aviso, t.Modales.Last());
    }

    [Fact]
    public void UnAbonoValidoBajaLaDeudaYQuedaEnElHistorialYEnElReporte()
    {
        using var t = new Tienda();
        Consultar(t, "5.555.555-5");
        var abono = t.Abrir<AbonoCreditoCliente>();
        // Before any payment, the form shows the current debt of 40.000.
        Assert.Equal("40.000", Texto(abono, "DeudaTotal"));
        Escribir(abono, "Comentario_field", "Depósito 123");
        Escribir(abono, "Abono_field", "15.000");
        Hacer(abono.Abonar);
        Assert.Equal("Abono registrado.", t.Modales.Last());

        var vista = Consultar(t, "5.555.555-5");
        // A payment of 15.000 lowers the used quota from 40.000 to 25.000.
        Assert.Equal("25.000", Texto(vista, "CupoUtilizado"));
        var ultimo = Filas<FilaHistorialCredito>(vista).Last();
        Assert.Equal(("Depósito 123", "Abono", "15.000"), (ultimo.Comentario.text, ultimo.TipoMovimento.text, ultimo.Monto.text));

        var reporte = t.Abrir<ReporteDeAbonos>();
        // The day field is left empty; a DatePicker with empty text gives today, so the only row
        // is today's payment, shown unformatted as 15000.
        Hacer(reporte.SolicitarAbonosDia);
        Assert.Equal(new[] { "15000" }, Filas<FilaAbonoCredito>(reporte).Select(f => f.MontoAbono.text));
    }

    [Fact]
    public void ElReporteDeAbonosListaElDiaOElMesYVeElCredito()
    {
        using var t = new Tienda();
        var reporte = t.Abrir<ReporteDeAbonos>();
        // The month is written as MM-yyyy; September 2026 holds a single seeded payment of 10000,
        // dated 08-09-2026.
        Escribir(reporte, "MesDate", "09-2026");
        Hacer(reporte.SolicitarAbonosMes);
        var fila = Filas<FilaAbonoCredito>(reporte).Single();
        Assert.Equal(new[] { "1", "Carla Núñez", "5.555.555-5", "10000", "Transferencia", "08-09-2026", "Otro Cajero" },
            new[] { fila.Numero, fila.Cliente, fila.RutCliente, fila.MontoAbono, fila.Comentario, fila.Fecha, fila.Cajero }.Select(x => x.text));
        Assert.Equal(("Total Abonos del mes septiembre:", "$10,000"), (Texto(reporte, "Titulo_TotalDeAbonos"), Texto(reporte, "TotalDeAbonos")));
        // That payment has no document, so its document button stays disabled.
        Assert.False(fila.VerDocumentoButton.interactable);

        Hacer(fila.VerCreditoCliente);
        Assert.Equal("Carla Núñez", Texto(t.Get<VistaClienteCredito>(), "Nombre"));

        Escribir(reporte, "DiaDate", "09-09-2026");
        Hacer(reporte.SolicitarAbonosDia);
        // No payment falls on 09-09-2026, so the list is empty, the empty-state text is shown and
        // the total is $0.
        Assert.Empty(Filas<FilaAbonoCredito>(reporte));
        Assert.Equal(("Total Abonos del día 09 de septiembre:", "No hay movimientos de Credito.", "$0"),
            (Texto(reporte, "Titulo_TotalDeAbonos"), Texto(reporte, "AbonosCredito_OutText"), Texto(reporte, "TotalDeAbonos")));

        // En un equipo chileno (coma decimal) el monto con punto del back-end se lee igual.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("es-CL");
        // A payment of 2500.4 is recorded for today and listed as 2500 under the es-CL culture.
        Hacer(() => t.Get<ApiController>().AbonarCupoCredito(new AbonarCupoCreditoViewModel { IdCredito = 1, Monto = 2500.4m, Comentario = "Vuelto", IdCajero = 1, IdSucursal = 1 }));
        Escribir(reporte, "DiaDate", DateTime.Today.ToString("dd-MM-yyyy"));
        Hacer(reporte.SolicitarAbonosDia);
        Assert.Equal("2500", Filas<FilaAbonoCredito>(reporte).Single().MontoAbono.text);
    }

    [Fact]
    public void ElReporteDeDeudasListaLosDeudoresDeLaSucursal()
    {
        using var t = new Tienda();
        var reporte = t.Abrir<ReporteDeCreditos>();
        Hacer(reporte.SolicitarDeudaClientesPorSucursalActual);
        var fila = Filas<FilaDeudaCredito>(reporte).Single();
        string dias = (DateTime.Today - new DateTime(2026, 9, 5)).Days.ToString();
        // The debtor row shows the 40000 still owed and 50000, the amount of the last movement at
        // this branch that is not a payment.
        Assert.Equal(new[] { "Carla Núñez", "5.555.555-5", "40000", "50000", "05-09-2026", dias, "Cajera Test" },
            new[] { fila.Cliente, fila.RutCliente, fila.CreditoUtilizado, fila.UltimoCredio, fila.Fecha, fila.Dias, fila.Cajero }.Select(x => x.text));
        Assert.Equal("$40,000", Texto(reporte, "TotalDeCreditos"));

        Hacer(fila.VerCreditoCliente);
        Assert.Equal("40.000", Texto(t.Get<VistaClienteCredito>(), "CupoUtilizado"));
    }
}
