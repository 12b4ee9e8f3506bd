using Xunit;
using static Tienda;

// Cotizaciones, documentos, anulación, modal de confirmación y DocumentoMapper.
public class DocumentosTests
{
    /// <summary>
    /// Quotations list FilaVoucher rows and the other screens list FilaDocumento rows, so the row
    /// type depends on the screen.
    /// </summary>
    private static List<string> Numeros(UnityEngine.Component pantalla) =>
        pantalla is CotizacionesHandler
            ? Filas<FilaVoucher>(pantalla).Select(f => f.Numero.text).ToList()
            : Filas<FilaDocumento>(pantalla).Select(f => f.Numero.text).ToList();

    [Fact]
    public void ListaLasCotizacionesDeLaSucursalYLasFiltra()
    {
        using var t = new Tienda();
        var cot = t.Abrir<CotizacionesHandler>();
        Hacer(cot.SolicitarCotizaciones);
        var fila = Filas<FilaVoucher>(cot)[0];
        Assert.Equal(new[] { "40", "20-09-2026 09:30", "76.000.111-2", "Taller Norte", "Otro Cajero", "203.000" },
            new[] { fila.Numero, fila.Fecha, fila.RutCliente, fila.NombreCliente, fila.Vendedor, fila.Total }.Select(x => x.text));
        Assert.Equal(new[] { "40", "41" }, Numeros(cot));

        Escribir(cot, "searchNombre", "carla");
        Hacer(cot.AplicarFiltrosVoucher);
        Assert.Equal(new[] { "41" }, Numeros(cot));
        Escribir(cot, "searchNombre", "");
        Escribir(cot, "searchNRut", "76.000");
        Escribir(cot, "searchNDocumento", "4");
        Hacer(cot.AplicarFiltrosVoucher);
        // Filters combine. "4" alone would also fit 41, and the RUT part leaves only 40.
        Assert.Equal(new[] { "40" }, Numeros(cot));

        Escribir(cot, "searchNDocumento", "99");
        Hacer(cot.AplicarFiltrosVoucher);
        Assert.Empty(Numeros(cot));
        // The title keeps the plural wording even with a count of zero.
        Assert.Equal("0 Cotizaciones encontrados.", Texto(cot, "TituloText"));

        Hacer(cot.LimpiarFiltrosVoucher);
        Assert.Equal(2, Numeros(cot).Count);
    }

    [Fact]
    public void SeleccionarUnaCotizacionLaConsultaYLlenaElCarro()
    {
        using var t = new Tienda();
        var cot = t.Abrir<CotizacionesHandler>();
        var carro = t.Abrir<PosHandler>();
        Hacer(cot.SolicitarCotizaciones);
        Hacer(Filas<FilaVoucher>(cot)[0].Seleccionar);

        Assert.Equal(("N. Documento : 40", "Rut : 76.000.111-2", "Cliente : Taller Norte"),
            (Texto(cot, "NumeroDocumentoText"), Texto(cot, "Rut_Text"), Texto(cot, "NombreCliente_Text")));
        Assert.Equal(40, t.Datos.documentoConsultado.NumeroDocumento);
        Assert.Equal((true, false, true, false),
            (Visible(cot, "BotonVoucher"), Visible(cot, "BotonCotizacion"), Visible(cot, "BotonModificarVoucher"), Visible(cot, "BotonAnularVoucher")));
        Assert.Equal(new[] { "BA-400", "PF-100" }, Filas<FilaItem>(carro).Select(f => f.CodInterno.text));
        Assert.Equal("178.000", Filas<FilaItem>(carro)[0].Valor.text);
        // The cart total matches the quotation total shown in its list row.
        Assert.Equal("203.000", Texto(carro, "Total_Text"));
    }

    [Fact]
    public void ListaDocumentosPorTipoConSuNombreYFiltraPorCodigoDeItem()
    {
        using var t = new Tienda();
        var docs = t.Abrir<DocumentosHandler>();
        Hacer(docs.SolicitarDocumentosBoletaYFacturas);
        Assert.Equal(new[] { "10", "20" }, Numeros(docs));
        Assert.Equal(new[] { "Boleta", "Factura" }, Filas<FilaDocumento>(docs).Select(f => f.Tipo.text));

        Escribir(docs, "searchCodInterno", "df-3");
        Hacer(docs.AplicarFiltrosVoucher);
        Assert.Equal(new[] { "20" }, Numeros(docs));
        Hacer(docs.LimpiarFiltrosVoucher);
        Assert.Equal(2, Numeros(docs).Count);

        Hacer(docs.SolicitarVouchersAnulados);
        Assert.Empty(Numeros(docs));
        // No document in the data is annulled yet, so this list starts empty.
        Assert.Equal("0 Documentos encontrados.", Texto(docs, "TituloText"));
    }

    [Fact]
    public void AnularUnDocumentoConsultadoConMotivoYConfirmacion()
    {
        using var t = new Tienda();
        var anulacion = t.Abrir<Anulacion>();
        Hacer(anulacion.PopularAnulacion);
        // Without a selected document, the annul screen refuses before showing any data.
        Assert.Equal("Debe contar con credenciales para solicitar anulacion.", t.Modales.Last());

        var docs = t.Abrir<DocumentosHandler>();
        Hacer(docs.SolicitarDocumentosBoletaYFacturas);
        Hacer(Filas<FilaDocumento>(docs)[0].Seleccionar);
        Hacer(anulacion.PopularAnulacion);
        Assert.Equal(("Cajera Test", "Carla Núñez", "10"), (Texto(anulacion, "NombreCajero"), Texto(anulacion, "Cliente"), Texto(anulacion, "NDocumento")));

        Hacer(anulacion.SolicitarAnulacion);
        Assert.Equal("Revisar los siguientes valores :  Debe ingresar el motivo de la Anulacion.", t.Modales.Last());
        var modal = t.Get<ModalConfirmacionUI>();
        // A missing motive is rejected before the confirmation modal opens.
        Assert.False(modal.gameObject.activeSelf);

        Escribir(anulacion, "MotivoAnulacion_field", "Error de caja");
        Hacer(anulacion.SolicitarAnulacion);
        Assert.True(modal.gameObject.activeSelf);
        Hacer(modal.botonCancelar.onClick.Invoke);
        Hacer(docs.SolicitarDocumentosBoletaYFacturas);
        // Cancelling must leave both documents in the normal list.
        Assert.Equal(new[] { "10", "20" }, Numeros(docs));

        Hacer(anulacion.SolicitarAnulacion);
        Hacer(modal.botonAceptar.onClick.Invoke);
        Assert.Equal("Documento 10 anulado.", t.Modales.Last());
        Hacer(docs.SolicitarDocumentosBoletaYFacturas);
        // The back-end changes the type of an annulled document to 16 or 17, so it leaves this
        // list and appears among the annulled ones.
        Assert.Equal(new[] { "20" }, Numeros(docs));
        Hacer(docs.SolicitarDocumentosBoletaYFacturasAnulados);
        Assert.Equal(new[] { "10" }, Numeros(docs));
        // The back-end appends the motive to the document's comments.
        Assert.Contains("Error de caja", t.Datos.documentos[0].Comentarios);
    }

    [Fact]
    public void ElModalMuestraSuMensajeYCierraAlAceptarOCancelar()
    {
        using var t = new Tienda();
        var modal = t.Get<ModalConfirmacionUI>();
        var hechos = new List<string>();
        modal.eventoConfirmacion.OnConfirm = () => hechos.Add("aceptar");
        modal.eventoConfirmacion.OnCancel = () => hechos.Add("cancelar");

        t.Abrir<ModalConfirmacionUI>();
        Assert.Equal("¿Estás seguro que deseas continuar?", modal.mensajeTexto.text);
        Hacer(modal.botonAceptar.onClick.Invoke);
        Assert.False(modal.gameObject.activeSelf);
        t.Abrir<ModalConfirmacionUI>();
        Hacer(modal.botonCancelar.onClick.Invoke);
        Assert.False(modal.gameObject.activeSelf);
        Assert.Equal(new[] { "aceptar", "cancelar" }, hechos);
    }

    [Fact]
    public void ElMapperLlevaCadaCampoYLosItems()
    {
        var items = new ListaItem { Items = { new Item { Codigo = 7, CodigoInterno = "X-7" } } };
        var doc = new Documento
        {
            Id = 3, RutEmisor = "1-9", NombreEmisor = "E", RutReceptor = "2-7", NombreReceptor = "R", GiroEmisor = "ge", GiroReceptor = "gr",
            ComunaEmisor = "ce", ComunaReceptor = "cr", CiudadEmisor = "ci", CiudadReceptor = "cj", DireccionEmisor = "de", DireccionReceptor = "dr",
            EmailEmisor = "ee", EmailReceptor = "er", TelefonoEmisor = "te", TelefonoReceptor = "tr", IdVendedor = 4, NombreVendedor = "V",
            Comentarios = "c", TotalDescuentos = null, Neto = 100, Iva = 19, Total = 119, FechaVencimiento = new DateTime(2026, 1, 2),
            IdTipoDocumento = 2, IdSucursal = 1, IdTipoCliente = 1, ListaItem = items
        };
        var vm = DocumentoMapper.ConvertirADocumentoViewModel(doc);

        // Each view-model field must exist on Documento with the same name. Otherwise GetField
        // returns null and the test throws.
        foreach (var campo in typeof(AltaOModificacionDocumentoViewModel).GetFields().Where(f => f.Name != "TotalDescuentos"))
            Assert.Equal(typeof(Documento).GetField(campo.Name).GetValue(doc), campo.GetValue(vm));
        // A null TotalDescuentos maps to 0.
        Assert.Equal(0, vm.TotalDescuentos);
        doc.TotalDescuentos = 500;
        Assert.Equal(500, DocumentoMapper.ConvertirADocumentoViewModel(doc).TotalDescuentos);
    }
}
