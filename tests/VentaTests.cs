using System.Globalization;
using TMPro;
using UnityEngine;
using Xunit;
using static Tienda;

// Pantalla de venta: lista de productos, filtros, exportación CSV, carro, stock y pagos.
public class VentaTests
{
    private static List<string> Codigos(POSProductosHandler pos) => Filas<FilaProductoVenta>(pos).Select(f => f.CodInterno.text).ToList();

    [Fact]
    public void AlAbrirLaVentaLleganLosProductosDeLaSucursal()
    {
        using var t = new Tienda();
        var pos = t.Abrir<POSProductosHandler>();

        var filas = Filas<FilaProductoVenta>(pos);
        Assert.Equal(new[] { "PF-100", "PF-200", "DF-300", "BA-400", "BA-450" }, filas.Select(f => f.CodInterno.text));
        var primera = filas[0];
        Assert.Equal(new[] { "1", "BO-P1", "Pastilla freno delantera 12mm", "Bosch", "NP-A1", "12mm", "3", "Rack 1", "25.000" },
            new[] { primera.Numero, primera.CodProveedor, primera.Descripcion, primera.Marca, primera.NParte, primera.Medida, primera.Stock, primera.Ubicacion, primera.Precio }.Select(x => x.text));
        Assert.Equal("No ingresada", filas[2].NParte.text);
        Assert.Equal("5", Texto(pos, "totalElementosText"));

        t.Datos.productosVenta[0].TotalStock = null;   // sin stock informado
        Hacer(pos.ActualizarListaProductos);
        Assert.Equal("N/A", Filas<FilaProductoVenta>(pos)[0].Stock.text);
    }

    [Fact]
    public void LasPaginasAvanzanYRetrocedenYLaUltimaEsMasCorta()
    {
        using var t = new Tienda();
        FijarPorPagina(t.Get<POSProductosHandler>(), 2);
        var pos = t.Abrir<POSProductosHandler>();
        Assert.Equal("3", Texto(pos, "TotalPaginasText"));
        Assert.False(Activo(pos, "botonPaginaAnterior"));
        Assert.True(Activo(pos, "botonPaginaSiguiente"));

        Hacer(pos.SiguientePagina);
        Hacer(pos.SiguientePagina);
        Assert.Equal(new[] { "BA-450" }, Codigos(pos));
        Assert.Equal("5", Filas<FilaProductoVenta>(pos)[0].Numero.text);
        Assert.False(Activo(pos, "botonPaginaSiguiente"));

        Hacer(pos.PaginaAnterior);
        Assert.Equal(new[] { "DF-300", "BA-400" }, Codigos(pos));
        Assert.Equal("2", Texto(pos, "paginaActualText"));
        Assert.True(Activo(pos, "botonPaginaAnterior"));
    }

    [Fact]
    public void FiltrarDesdeOtraPaginaMuestraLaPrimeraConElTotalFiltrado()
    {
        using var t = new Tienda();
        FijarPorPagina(t.Get<POSProductosHandler>(), 2);
        var pos = t.Abrir<POSProductosHandler>();
        Hacer(pos.SiguientePagina);
        Escribir(pos, "searchCodigo", "BA*");

        Assert.Equal(new[] { "BA-400", "BA-450" }, Codigos(pos));
        Assert.Equal(new[] { "1", "1", "2" }, new[] { "paginaActualText", "TotalPaginasText", "totalElementosText" }.Select(c => Texto(pos, c)));
        Assert.False(Activo(pos, "botonPaginaSiguiente"));
    }

    [Theory]
    [InlineData("searchCodigo", "PF*", "PF-100 PF-200")]       // x*: empieza con
    [InlineData("searchCodigo", "*300", "DF-300")]             // *x: termina con
    [InlineData("searchCodigo", "*-4*", "BA-400 BA-450")]      // *x*: contiene
    [InlineData("searchCodigo", "VA-7", "BA-450")]             // sin comodín: contiene (código proveedor)
    [InlineData("searchCodigo", "R-4", "BA-400")]              // código de referencia
    [InlineData("searchInputField", "60*blue", "BA-400")]      // a*b
    [InlineData("searchMedida", "\"60ah\"", "BA-400")]         // "exacto"
    [InlineData("searchMedida", "\"0ah\"", "")]
    [InlineData("searchMedida", "\"", "")]                     // una comilla sola (al empezar a escribir "exacto")
    [InlineData("searchMedida", "0ah", "BA-400 BA-450")]
    [InlineData("searchMarca", "varta", "BA-400 BA-450")]
    [InlineData("searchInputField", "brasil", "PF-100 DF-300")]   // origen
    [InlineData("searchInputField", "discos", "DF-300")]          // subcategoría
    [InlineData("searchInputField", "baterías", "BA-400 BA-450")] // categoría
    [InlineData("searchInputField", "oem-12v", "BA-400")]         // OEM
    [InlineData("searchInputField", "np-b2", "PF-200")]           // número de parte
    [InlineData("searchInputField", "pastilla*", "PF-100 PF-200")] // nombre corto
    public void LosFiltrosSiguenLasReglasDeComodines(string campo, string texto, string esperados)
    {
        using var t = new Tienda();
        var pos = t.Abrir<POSProductosHandler>();
        Escribir(pos, campo, texto);

        var esperado = esperados.Split(' ', StringSplitOptions.RemoveEmptyEntries).OrderBy(x => x);
        Assert.Equal(esperado, Codigos(pos).OrderBy(x => x));
        Assert.Equal(esperado, t.Datos.productosFiltradosIds.Select(t.Datos.ObtenerCodigoInternoProductoPorId).OrderBy(x => x));
    }

    [Fact]
    public void CategoriaYSubcategoriaFiltranYLimpiarRestauraTodo()
    {
        using var t = new Tienda();
        var pos = t.Abrir<POSProductosHandler>();
        Hacer(() => pos.FiltroCategorias.value = 1);
        Assert.Equal(new[] { "Todas", "Pastillas", "Discos" }, pos.FiltroSubcategorias.options);
        Assert.Equal(3, Codigos(pos).Count);

        Hacer(() => pos.FiltroSubcategorias.value = 2);
        Assert.Equal(new[] { "DF-300" }, Codigos(pos));

        Escribir(pos, "searchMarca", "nada");
        Assert.Empty(Codigos(pos));
        Assert.Empty(t.Datos.productosFiltradosIds);

        Hacer(pos.LimpiarFiltros);
        Assert.Equal(5, Codigos(pos).Count);

        // Enter aplica los filtros escritos.
        pos.searchCodigo.onValueChanged.RemoveAllListeners();
        pos.searchCodigo.text = "BA*";
        Assert.Equal(5, Codigos(pos).Count);
        Motor.PresionarTecla(KeyCode.Return);
        Correr();
        Assert.Equal(new[] { "BA-400", "BA-450" }, Codigos(pos).OrderBy(x => x));
    }

    [Fact]
    public void ExportaLosProductosFiltradosACsvYSinProductosSoloAvisa()
    {
        using var t = new Tienda();
        var pos = t.Abrir<POSProductosHandler>();
        Escribir(pos, "searchCodigo", "BA*");
        pos.GenerarExcelConProductosFiltrados();

        var lineas = File.ReadAllLines(Directory.GetFiles(t.Carpeta, "ProductosFiltrados_*.csv").Single());
        Assert.Equal("Plaza:,Valdivia", lineas[0].TrimStart('\uFEFF'));
        Assert.Equal("Sucursal:,Local Uno", lineas[1]);
        Assert.Equal("1,=\"BA-400\",VA-60,Batería 60Ah Blue,Varta,Auto,60Ah,4,Rack 2,=\"89000\"", lineas[4]);
        Assert.Equal(6, lineas.Length);

        Escribir(pos, "searchCodigo", "ZZ*");
        pos.GenerarExcelConProductosFiltrados();
        Assert.Single(Directory.GetFiles(t.Carpeta, "*.csv"));
        Assert.Contains((LogType.Warning, "No hay productos filtrados para exportar."), t.Registros);
    }

    [Fact]
    public void AgregarAlCarroTomaUnaUnidadDelStockYSinStockAvisa()
    {
        using var t = new Tienda();
        var pos = t.Abrir<POSProductosHandler>();
        var carro = t.Abrir<PosHandler>();
        var filas = Filas<FilaProductoVenta>(pos);

        Hacer(filas[0].AgregarProducto);
        Assert.Equal(2, t.Datos.ObtenerTotalStockPorId(1, 5));
        Assert.Equal("2", filas[0].Stock.text);
        var item = Filas<FilaItem>(carro).Single();
        Assert.Equal(new[] { "PF-100", "Pastilla freno delantera 12mm", "25.000", "Producto", "Rack 1", "25.000" },
            new[] { item.CodInterno, item.Descripcion, item.PrecioUnitario, item.Tipo, item.Ubicacion, item.Valor }.Select(x => x.text));

        Hacer(filas[2].AgregarProducto);
        Assert.Equal("Stock Insuficiente", t.Modales.Last());
        Assert.Single(Filas<FilaItem>(carro));
    }

    [Fact]
    public void LasFilasDelCarroCambianCantidadQuitanYBuscanDescuento()
    {
        using var t = new Tienda();
        var pos = t.Abrir<POSProductosHandler>();
        var carro = t.Abrir<PosHandler>();
        Hacer(Filas<FilaProductoVenta>(pos)[1].AgregarProducto);   // PF-200, stock 1
        Hacer(Filas<FilaItem>(carro)[0].IncrementarCantidad);
        Assert.Equal("Stock insuficiente", t.Modales.Last());

        Hacer(Filas<FilaProductoVenta>(pos)[0].AgregarProducto);   // PF-100, stock 3
        Hacer(Filas<FilaItem>(carro)[1].IncrementarCantidad);
        var item = Filas<FilaItem>(carro)[1];
        Assert.Equal(("2", "50.000"), (item.cantidad.text, item.Valor.text));
        Assert.Equal("68.000", Texto(carro, "Total_Text"));

        Hacer(item.DecrementarCantidad);
        Hacer(Filas<FilaItem>(carro)[1].DecrementarCantidad);
        Assert.Equal("1", Filas<FilaItem>(carro)[1].cantidad.text);

        int? descuento = null;
        t.Escena.Evento<GameEventIntSO>("BuscarDescuentoProducto").OnEventRaised += id => descuento = id;
        Filas<FilaItem>(carro)[1].BuscarDescuentos();
        Assert.Equal(1, descuento);

        Hacer(Filas<FilaItem>(carro)[1].RemoverItem);
        Assert.Equal(3, t.Datos.ObtenerTotalStockPorId(1, 5));
        Assert.Equal("18.000", Texto(carro, "Total_Text"));
    }

    [Fact]
    public void LosPagosSumanLoPagadoYLoQueFalta()
    {
        using var t = new Tienda();
        var pos = t.Abrir<POSProductosHandler>();
        t.Abrir<PosHandler>();
        var pagos = t.Abrir<PagoHandler>();
        Hacer(Filas<FilaProductoVenta>(pos)[0].AgregarProducto);   // 25.000

        Hacer(pagos.AgregarImporte);
        var primera = Filas<FilaImporte>(pagos)[0];
        Escribir(primera, "AbonoInput", "20000");
        Hacer(() => primera.TipoPago.value = 3);
        Assert.Equal("20.000", primera.AbonoInput.text);
        Assert.Equal(4, primera.GetTipoPago());
        Assert.Equal(("20.000", "5.000"), (Texto(pagos, "TotalPagado_Text"), Texto(pagos, "Restante_Text")));

        Hacer(pagos.AgregarImporte);
        Escribir(Filas<FilaImporte>(pagos)[1], "AbonoInput", "5.000");
        Assert.Equal("0", Texto(pagos, "Restante_Text"));

        Hacer(primera.EliminarFila);
        Assert.Single(Filas<FilaImporte>(pagos));
        Assert.Equal(("5.000", "20.000"), (Texto(pagos, "TotalPagado_Text"), Texto(pagos, "Restante_Text")));

        // Un dígito escrito tras el punto de miles: el caret queda justo después de él.
        var abono = Filas<FilaImporte>(pagos)[0].AbonoInput;
        abono.stringPosition = 3;
        abono.text = "5.1000";
        Assert.Equal(("51.000", 2), (abono.text, abono.stringPosition));
    }
}
