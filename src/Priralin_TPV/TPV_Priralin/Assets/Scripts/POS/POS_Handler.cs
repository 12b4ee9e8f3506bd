/*
 * Filters, sorts and pages a product list for a Unity point-of-sale screen, and exports the
 * current result to CSV. OnEnable asks ApiController for the branch's products and wires every
 * search field, both dropdowns and the paging buttons so that each change runs AplicarFiltros.
 * Products come in through ActualizarListaProductos, which reads
 * DataManager.Instance.productosVenta, or through ListaResultado. AplicarFiltros narrows
 * productosRegistrados into productosActuales, publishes the resulting ids to DataManager and
 * hands off to ListarProductos. ListarProductos resets paging to page one and rebuilds the visible
 * rows. The CSV export and the paging buttons both read productosActuales, so they always reflect
 * the last filter that was applied.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class POSProductosHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    public GameEventSO OffCargaScreen;
    public Color oddColor;
    public Color evenColor;
    /// <summary>
    /// Overwritten from DataManager in ActualizarDropdowns; category dropdown index i maps to
    /// categorias[i - 1] because option 0 is "Todas".
    /// </summary>
    [SerializeField] public List<Categoria> categorias = new List<Categoria>();
    /// <summary>
    /// Subcategories of the selected category, with the same offset: subcategory dropdown index k
    /// maps to currentSubcategorias[k - 1]; empty while "Todas" is selected.
    /// </summary>
    private List<Subcategoria> currentSubcategorias = new List<Subcategoria>();
    [Header("Campos de Busqueda")]
    [Space]
    private List<ProductoResultado> productosActuales = new List<ProductoResultado>();
    /// <summary>
    /// Full unfiltered set; ActualizarListaProductos assigns the DataManager list object itself, so
    /// both names refer to the same list.
    /// </summary>
    private List<ProductoResultado> productosRegistrados = new List<ProductoResultado>();
    private DescuentoActivoProductoViewModel DescuentoSeleccioando = new DescuentoActivoProductoViewModel();
    /// <summary>
    /// Page size handed to every new Paginacion, so a change here takes effect on the next filter
    /// or reload.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 10;
    [Header("Inputs Busqueda")]
    [Space]
    public TMP_Dropdown FiltroCategorias;
    public TMP_Dropdown FiltroSubcategorias;
    public TMP_InputField searchInputField;

    public TMP_InputField searchCodigo;

    public TMP_InputField searchMarca;

    public TMP_InputField searchMedida;
    public Transform ProductosTransform;
    public FilaProductoVenta filaProducto;

    [Header("Paginacion Productos")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;

    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;

    /// <summary>
    /// Recreated by InicializarPaginacion on every ListarProductos, so any filter change sends the
    /// view back to page one.
    /// </summary>
    private Paginacion paginacion;

    public GameEventStringSO Modal;

    private void OnEnable()
    {
        // Only starts the request and raises the loading screen; the received products are applied
        // later through ActualizarListaProductos.
        SolicitarListaProductos();

        // Registrar los eventos de cambio en búsqueda
        searchInputField.onValueChanged.AddListener(OnCambioBusquedaGeneral);
        searchCodigo.onValueChanged.AddListener(OnCambioBusquedaCodigo);
        // These handlers are lambdas with no stored reference, which is why OnDisable has to clear
        // them with RemoveAllListeners instead of RemoveListener.
        searchMarca.onValueChanged.AddListener(_ => AplicarFiltros());
        searchMedida.onValueChanged.AddListener(_ => AplicarFiltros());
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        FiltroCategorias.onValueChanged.AddListener((int value) => OnCategoriaChanged());
        
        // Rebuilding the dropdowns ends in AplicarFiltros, which runs over whatever
        // productosRegistrados holds at this moment, possibly an empty list before the API result
        // arrives.
        ActualizarDropdowns();
    }
    private void OnDisable()
    {
        // Remover los eventos de cambio en búsqueda
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        searchInputField.onValueChanged.RemoveListener(OnCambioBusquedaGeneral);
        searchCodigo.onValueChanged.RemoveListener(OnCambioBusquedaCodigo);
        // RemoveAllListeners drops every runtime listener on these events, not only the ones added
        // in OnEnable.
        searchMarca.onValueChanged.RemoveAllListeners();
        searchMedida.onValueChanged.RemoveAllListeners();
        FiltroCategorias.onValueChanged.RemoveAllListeners();
    }

    private void OnCambioBusquedaGeneral(string a) { AplicarFiltros(); }

    private void OnCambioBusquedaCodigo(string a) { AplicarFiltros(); }

    /// <summary>
    /// Refills the category dropdown with "Todas" plus each category name in list order, so option
    /// positions stay aligned with categorias indices.
    /// </summary>
    public void ActualizarDropdowns()
    {
        categorias = DataManager.Instance.categorias;
        List<string> categoryOptions = new List<string> { "Todas" };
        foreach (var cat in categorias)
        {
            categoryOptions.Add(cat.Nombre);
        }
        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(categoryOptions);
        FiltroCategorias.value = 0;
        // Called explicitly so subcategories and filters refresh even when the dropdown value was
        // already 0 and assigning it raised no change event.
        OnCategoriaChanged();
    }

    public void OnCategoriaChanged()
    {
        if (FiltroCategorias.value == 0)
        {
            //Todas
            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(new List<string> { "Todas" });
            FiltroSubcategorias.value = 0;
            currentSubcategorias = new List<Subcategoria>();
        }
        else
        {
            // Example: dropdown value 3 selects categorias[2], because option 0 is "Todas".
            Categoria selectedCat = categorias[FiltroCategorias.value - 1];
            currentSubcategorias = selectedCat.Subcategorias;
            List<string> subcatOptions = new List<string> { "Todas" };
            foreach (var sub in currentSubcategorias)
            {
                subcatOptions.Add(sub.Nombre);
            }
            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(subcatOptions);
            // Subcategory goes back to "Todas" on every category change so an index chosen for the
            // old category is never applied to the new one's list.
            FiltroSubcategorias.value = 0;
        }
        // Both branches end here, so changing category always refilters and repaginates.
        AplicarFiltros();
    }

    /// <summary>
    /// Each non-empty criterion must pass (logical AND); a criterion left empty or at "Todas" is
    /// skipped.
    /// </summary>
    public void AplicarFiltros()
    {
        // Obtener valores de búsqueda de cada InputField
        string codigoFiltro = searchCodigo.text.Trim();
        string busquedaGeneral = searchInputField.text.Trim().ToLower();
        string filtroMarca = searchMarca.text.Trim().ToLower();
        string filtroMedida = searchMedida.text.Trim().ToLower();

        // Filtrar, ordenar y convertir a lista
        productosActuales = productosRegistrados
            .Where(p =>
            {
                // -----------------------------
                // 1) Búsqueda por código
                // -----------------------------
                if (!string.IsNullOrEmpty(codigoFiltro))
                {
                    // A product passes the code filter if any one of its three codes matches.
                    if (!FiltrarPorCriterio(p.CodigoInterno, codigoFiltro) && !FiltrarPorCriterio(p.CodigoProveedor, codigoFiltro) && !FiltrarPorCriterio(p.CodigoReferencia, codigoFiltro))
                        return false;
                }

                // -----------------------------
                // 2) Búsqueda general
                // -----------------------------
                if (!string.IsNullOrEmpty(busquedaGeneral))
                {
                    if (!FiltrarBusquedaGeneral(p, busquedaGeneral))
                        return false;
                }

                // -----------------------------
                // 3) Filtro por Marca
                // -----------------------------
                if (!string.IsNullOrEmpty(filtroMarca))
                {
                    if (!p.IdMarca.HasValue || !MatchesWildcard(DataManager.Instance.GetMarca(p.IdMarca.Value), filtroMarca))
                        return false;
                }

                // -----------------------------
                // 4) Filtro por Medida
                // -----------------------------
                if (!string.IsNullOrEmpty(filtroMedida))
                {
                    if (string.IsNullOrEmpty(p.Medida) || !MatchesWildcard(p.Medida, filtroMedida))
                        return false;
                }

                // -----------------------------
                // 5) Filtro por Categoría (dropdown)
                // -----------------------------
                if (FiltroCategorias.value != 0)
                {
                    // The selected category id is read through the same index - 1 offset used when
                    // building the dropdown.
                    if (!p.IdCategoria.HasValue || p.IdCategoria.Value != categorias[FiltroCategorias.value - 1].Id)
                        return false;
                }

                // -----------------------------
                // 6) Filtro por Subcategoría (dropdown)
                // -----------------------------
                if (FiltroSubcategorias.value != 0)
                {
                    // The Count check stops an index lookup into an empty subcategory list while
                    // "Todas" is the category.
                    if (!p.IdSubcategoria.HasValue || currentSubcategorias.Count == 0 || p.IdSubcategoria.Value != currentSubcategorias[FiltroSubcategorias.value - 1].Id)
                        return false;
                }

                return true;
            })
            .OrderBy(p => ObtenerValorNumericoDeDescripcion(p.DescripcionProducto))
            .ThenBy(p => p.DescripcionProducto)
            .ToList();
        // Shares the filtered ids through DataManager, in the same order as the sorted list.
        DataManager.Instance.productosFiltradosIds = productosActuales.Select(p => p.Id).ToList();

        ListarProductos();
    }
    /// <summary>
    /// Empties every field and dropdown, then shows the full list in its stored order, without the
    /// numeric sort AplicarFiltros applies.
    /// </summary>
    public void LimpiarFiltros()
    {
        // Limpiar textos de búsqueda
        searchCodigo.text = string.Empty;
        searchInputField.text = string.Empty;
        searchMarca.text = string.Empty;
        searchMedida.text = string.Empty;
        FiltroCategorias.value = 0;
        FiltroSubcategorias.value = 0;
        // Reiniciar la lista filtrada con todos los productos
        productosActuales = new List<ProductoResultado>(productosRegistrados);
        ActualizarPagina();
    }
    /// <summary>
    /// An empty or null field never matches, so a product without that code fails that criterion.
    /// </summary>
    private bool FiltrarPorCriterio(string campo, string filtro)
    {
        if (string.IsNullOrEmpty(campo))
            return false;
        return MatchesWildcard(campo, filtro);
    }
    /// <summary>
    /// Returns true on the first field that matches, checking names, measure, looked-up brand,
    /// origin, category and subcategory, then every OEM and part number.
    /// </summary>
    private bool FiltrarBusquedaGeneral(ProductoResultado p, string filtro)
    {
        if (!string.IsNullOrEmpty(p.NombreCorto) && MatchesWildcard(p.NombreCorto, filtro))
            return true;
        if (!string.IsNullOrEmpty(p.DescripcionProducto) && MatchesWildcard(p.DescripcionProducto, filtro))
            return true;
        if (!string.IsNullOrEmpty(p.Medida) && MatchesWildcard(p.Medida, filtro))
            return true;
        if (p.IdMarca.HasValue && MatchesWildcard(DataManager.Instance.GetMarca(p.IdMarca.Value), filtro))
            return true;
        if (p.IdOrigen.HasValue && MatchesWildcard(DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value), filtro))
            return true;
        if (p.IdCategoria.HasValue && MatchesWildcard(DataManager.Instance.GetCategoria(p.IdCategoria.Value), filtro))
            return true;
        // The subcategory name lookup needs both ids, so a product with only a subcategory id is
        // skipped for this field.
        if (p.IdSubcategoria.HasValue && p.IdCategoria.HasValue && MatchesWildcard(DataManager.Instance.GetSubcategoria(p.IdCategoria.Value, p.IdSubcategoria.Value), filtro))
            return true;
        if (p.Oems != null && p.Oems.Any(oem => MatchesWildcard(oem, filtro)))
            return true;
        if (p.NumerosParte != null && p.NumerosParte.Any(np => MatchesWildcard(np, filtro)))
            return true;

        return false;
    }

    /// <summary>
    /// Same fields as FiltrarBusquedaGeneral, but needs a whole-value match that ignores case
    /// instead of a wildcard pattern.
    /// </summary>
    private bool EsCoincidenciaExacta(ProductoResultado p, string filtro)
    {
        if (!string.IsNullOrEmpty(p.NombreCorto) && p.NombreCorto.Equals(filtro, StringComparison.OrdinalIgnoreCase))
            return true;
        if (!string.IsNullOrEmpty(p.DescripcionProducto) && p.DescripcionProducto.Equals(filtro, StringComparison.OrdinalIgnoreCase))
            return true;
        if (!string.IsNullOrEmpty(p.Medida) && p.Medida.Equals(filtro, StringComparison.OrdinalIgnoreCase))
            return true;
        if (p.IdMarca.HasValue && DataManager.Instance.GetMarca(p.IdMarca.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase))
            return true;
        if (p.IdOrigen.HasValue && DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase))
            return true;
        if (p.IdCategoria.HasValue && DataManager.Instance.GetCategoria(p.IdCategoria.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase))
            return true;
        if (p.IdSubcategoria.HasValue && p.IdCategoria.HasValue && DataManager.Instance.GetSubcategoria(p.IdCategoria.Value, p.IdSubcategoria.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase))
            return true;
        if (p.Oems != null && p.Oems.Any(oem => oem.Equals(filtro, StringComparison.OrdinalIgnoreCase)))
            return true;
        if (p.NumerosParte != null && p.NumerosParte.Any(np => np.Equals(filtro, StringComparison.OrdinalIgnoreCase)))
            return true;

        return false;
    }

    /// <summary>
    /// Case-insensitive matching where * stands for any text; a pattern without * matches anywhere
    /// inside the input.
    /// </summary>
    private bool MatchesWildcard(string input, string pattern)
    {
        //Coincidencia exacta con comillas

        if (pattern.Length > 1 && pattern.StartsWith("\"") && pattern.EndsWith("\""))
        {
            string exactPattern = pattern.Substring(1, pattern.Length - 2);
            string escapedPattern = "^" + Regex.Escape(exactPattern).Replace("\\*", ".*") + "$";
            return Regex.IsMatch(input, escapedPattern, RegexOptions.IgnoreCase);
        }

        // coincidencias parciales con separaciones
        pattern = pattern.Trim();
        bool startsWithWildcard = pattern.StartsWith("*");
        bool endsWithWildcard = pattern.EndsWith("*");

        // Caso: si el patrón contiene asteriscos en el medio, forzamos a (.*)
        if (!startsWithWildcard && !endsWithWildcard && pattern.Contains("*"))
        {
            string regexInner = ".*" + Regex.Escape(pattern).Replace("\\*", ".*") + ".*";
            return Regex.IsMatch(input, regexInner, RegexOptions.IgnoreCase);
        }

        string coreText = pattern;
        if (startsWithWildcard)
        {
            // Drops the leading asterisk; a lone "*" becomes an empty core after this step.
            coreText = coreText.Substring(1);
        }
        // The length check covers the lone "*" case, which leaves an empty core and a regex of
        // .*.* that matches everything.
        if (endsWithWildcard && coreText.Length > 0)
        {
            coreText = coreText.Substring(0, coreText.Length - 1);
        }

        string escapedCore = Regex.Escape(coreText);

        string finalRegex;
        // "*abc" only matches inputs ending in abc.
        if (startsWithWildcard && !endsWithWildcard)
        {
            // Termina en este texto -> ".*text$"
            finalRegex = ".*" + escapedCore + "$";
        }
        else if (!startsWithWildcard && endsWithWildcard)
        {
            // Empieza exactamente con este texto -> "^text.*"
            finalRegex = "^" + escapedCore + ".*";
        }
        else if (startsWithWildcard && endsWithWildcard)
        {
            // Contiene esta palabra -> ".*text.*"
            finalRegex = ".*" + escapedCore + ".*";
        }
        else
        {
            // Sin asteriscos => coincide en cualquier parte -> ".*text.*"
            finalRegex = ".*" + Regex.Escape(pattern) + ".*";
        }

        return Regex.IsMatch(input, finalRegex, RegexOptions.IgnoreCase);
    }

    void Update()
    {
        // Enter reruns the same filtering already triggered by field changes, for example after
        // data arrived while the fields were unchanged.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            AplicarFiltros();
        }
    }
    /// <summary>
    /// Keeps the first child of ProductosTransform and destroys every later one.
    /// </summary>
    public void LimpiarListaProductos()
    {
        if (ProductosTransform.childCount > 1)
        {
            // Destroy is deferred to the end of the frame, so childCount does not shrink while
            // this loop runs.
            for (int i = 1; i < ProductosTransform.childCount; i++)
            {
                Destroy(ProductosTransform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Shows the loading screen before the request for the current branch's products.
    /// </summary>
    public void SolicitarListaProductos()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarProductosNegocio(DataManager.Instance.sucursalActual.id);
    }
    /// <summary>
    /// Shows the stored list as is, with no filters and no numeric sort, even if search fields
    /// still hold text.
    /// </summary>
    public void ActualizarListaProductos()
    {
        productosRegistrados = DataManager.Instance.productosVenta;
        productosActuales = productosRegistrados;
        ListarProductos();
    }

    /// <summary>
    /// Shows an externally supplied list directly, bypassing the filters and productosRegistrados.
    /// </summary>
    public void ListaResultado(List<ProductoResultado> list)
    {
        productosActuales = list;
        ListarProductos();
    }

    /// <summary>
    /// Rebuilds rows from page one; an empty list resets the counters to zero and disables both
    /// paging buttons.
    /// </summary>
    public void ListarProductos()
    {
        LimpiarListaProductos();

        // Verificamos si no hay productos encontrados
        if (productosActuales.Count == 0)
        {
            RespuestaConsulta("0 Productos encontrados.");
            InicializarPaginacion(0);
            paginaActualText.text = TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = botonPaginaSiguiente.interactable = false;
            return;
        }

        InicializarPaginacion(productosActuales.Count);

        ActualizarPagina();
    }

    /// <summary>
    /// Always starts at page 1 and also updates the total item label.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    /// <summary>
    /// Draws only the current page's rows from productosActuales using paginacion's start and end
    /// indices.
    /// </summary>
    public void ActualizarPagina()
    {
        LimpiarListaProductos();

        // Si no hay productos, mostramos un mensaje y salimos
        if (productosActuales.Count == 0)
        {
            RespuestaConsulta("No hay productos disponibles.");
            return;
        }

        // Actualizar estado de los botones
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        // Asegurarse de que no se excede la lista
        indiceFinal = Mathf.Min(indiceFinal, productosActuales.Count);

        // Instanciar filas de producto y asignar colores
        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            ProductoResultado p = productosActuales[i];
            FilaProductoVenta fila = Instantiate(filaProducto, ProductosTransform);

            // Row number is the position in the whole filtered list, so a page other than the
            // first does not restart at 1.
            int posicion = i + 1;
            PopularDatosProducto(posicion, fila, p);

            // Color follows the global index, so stripes continue consistently across pages.
            if (i % 2 == 0)
                fila.Background.color = evenColor;
            else
                fila.Background.color = oddColor;
        }

        // Actualizar el texto de paginación
        ActualizarTextoPaginacion();
    }
    // Método para avanzar a la siguiente página
    public void SiguientePagina()
    {
        // Paginacion moves the page, then the rows are redrawn from the same productosActuales.
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    // Método para retroceder a la página anterior
    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    // Actualizar el texto de paginación
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// Fills one row, using "No ingresada" or "N/A" for missing values; only the first part number
    /// is shown.
    /// </summary>
    private void PopularDatosProducto(int pos, FilaProductoVenta f, ProductoResultado p)
    {
        f.Numero.text = pos.ToString();
        f.CodInterno.text = p.CodigoInterno ?? "No ingresada";
        f.CodProveedor.text = p.CodigoProveedor ?? "No ingresada";
        f.Descripcion.text = p.DescripcionProducto ?? "No ingresada";
        if (f.Marca != null)
        {
            f.Marca.text = p.IdMarca.HasValue ? GetMarcaById(p.IdMarca.Value) : "No ingresada";
        }
        if (p.NumerosParte != null && p.NumerosParte.Any() && p.NumerosParte[0] != null)
        {
            f.NParte.text = p.NumerosParte[0].ToString();
        }
        else
        {
            f.NParte.text = "No ingresada";
        }
        f.Medida.text = p.Medida ?? "No ingresada";
        f.Stock.text = p.TotalStock.HasValue ? p.TotalStock.Value.ToString() : "N/A";
        f.Ubicacion.text = p.NombreUbicacion ?? "N/A";
        // N0 with Spanish culture gives no decimals and dot thousands, e.g. 1234567 shows as
        // 1.234.567.
        f.Precio.text = p.Precio.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); 
        // A missing stock becomes 0 here, while the label shows "N/A".
        f.StockAmount = p.TotalStock.GetValueOrDefault();
        if (p.IdUbicacionStock.HasValue)
        {
            f.SetIdUbicacionStock(p.IdUbicacionStock.Value);
        }
        f.SetId(p.Id);
    }
    public void RespuestaConsulta(string mensaje)
    {
    }
    /// <summary>
    /// Sort key for AplicarFiltros, taken from the first integer or decimal in the text; a comma is
    /// treated as the decimal point, so "Aceite 2,5L" yields 2.5.
    /// </summary>
    private double ObtenerValorNumericoDeDescripcion(string descripcion)
    {
        if (string.IsNullOrEmpty(descripcion))
            return double.MaxValue;

        // Regex que encuentra números (enteros o decimales) dentro de la cadena
        var match = Regex.Match(descripcion, @"\d+([.,]\d+)?");
        if (match.Success)
        {
            string valorNumericoStr = match.Value.Replace(',', '.');
            // Parsed with invariant culture after the comma swap, so the result does not depend on
            // the device locale.
            if (double.TryParse(valorNumericoStr,
                                NumberStyles.Any,
                                CultureInfo.InvariantCulture,
                                out double valorNumerico))
            {
                return valorNumerico;
            }
        }

        // Si no hay número, devolvemos algo gigante para que salgan al final al ordenar
        return double.MaxValue;
    }

    public string GetMarcaById(int id)
    {
        return DataManager.Instance.GetMarca(id);
    }

    public string GetCategoriaById(int id)
    {
        return DataManager.Instance.GetCategoria(id);
    }
    public string GetSubcategoriaById(int id, int idSubcat)
    {
        return DataManager.Instance.GetSubcategoria(id, idSubcat);
    }



    // Función para generar el CSV con solo los productos filtrados
    public void GenerarExcelConProductosFiltrados()
    {
        if (productosActuales == null || productosActuales.Count == 0)
        {
            Debug.LogWarning("No hay productos filtrados para exportar.");
            return;
        }

        StringBuilder sb = new StringBuilder();

        // Información de la sucursal y plaza justo al inicio en dos líneas,
        // usando solo la primera celda de cada fila
        int sucursalId = DataManager.Instance.sucursalActual.id;
        string plaza   = DataManager.Instance.ObtenerNombrePlazaPorIdSucursal(sucursalId);
        string sucursal= DataManager.Instance.ObtenerNombreSucursalPorId(sucursalId);

        // A comma splits each label and its value into two cells; the names are not passed through
        // CsvSafe.
        sb.AppendLine("Plaza:," + plaza);
        sb.AppendLine("Sucursal:," + sucursal);
        sb.AppendLine(); // línea en blanco para separar

        // Encabezado de columnas
        sb.AppendLine("N°,Cod. Interno,Codigo Proveedor,Descripción,Marca,SubgCategoria,Medida,Stock,Ubicación,Precio");

        // Datos con índice
        int index = 1;
        foreach (var p in productosActuales)
        {
            // Forzamos que CodInterno se trate como texto en Excel
            string codInterno = "=\"" + p.CodigoInterno + "\"";

            // Si hay coma, comillas o salto de línea, rodear de comillas
            string codProveedor = CsvSafe(p.CodigoProveedor ?? "No ingresada");
            string descripcion  = CsvSafe(p.DescripcionProducto ?? "No ingresada");
            string marca        = p.IdMarca.HasValue
                                    ? CsvSafe(DataManager.Instance.GetMarca(p.IdMarca.Value))
                                    : "No ingresada";
            string subcat       = (p.IdCategoria.HasValue && p.IdSubcategoria.HasValue)
                                    ? CsvSafe(DataManager.Instance.GetSubcategoria(p.IdCategoria.Value, p.IdSubcategoria.Value))
                                    : "No ingresada";

            string medidaSafe   = string.IsNullOrWhiteSpace(p.Medida)
                                    ? "No ingresada"
                                    : CsvSafe(p.Medida);

            string stock        = p.TotalStock.HasValue ? p.TotalStock.Value.ToString() : "N/A";
            string ubicacion    = CsvSafe(p.NombreUbicacion ?? "N/A");
            // Convertir el precio a texto
            string precio       = $"=\"{p.Precio}\"";

            // Armar la línea del CSV, incluyendo el índice al inicio
            sb.AppendLine($"{index},{codInterno},{codProveedor},{descripcion},{marca},{subcat},{medidaSafe},{stock},{ubicacion},{precio}");

            index++;
        }

        // Generar nombre dinámico con timestamp
        string fechaHora = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        // Saved in the app's persistent data folder, named with a yyyyMMdd_HHmmss local timestamp
        // so each export gets a new file.
        string rutaSalida = Path.Combine(Application.persistentDataPath, $"ProductosFiltrados_{fechaHora}.csv");

        // Escribir en UTF8
        File.WriteAllText(rutaSalida, sb.ToString(), Encoding.UTF8);

        // Opcional: abrir en el explorador (Windows)
        Application.OpenURL("file:///" + rutaSalida);
    }
    /// <summary>
    /// Quotes a value containing a comma or a quote and doubles any inner quotes; e.g. a"b,c
    /// becomes "a""b,c". Null or empty input gives an empty cell.
    /// </summary>
    private string CsvSafe(string input)
    {
        if (string.IsNullOrEmpty(input))
            return "";

        // Si contiene coma o comillas, rodear de comillas y duplicar comillas internas
        if (input.Contains(",") || input.Contains("\""))
        {
            return "\"" + input.Replace("\"", "\"\"") + "\"";
        }
        return input;
    }
}
