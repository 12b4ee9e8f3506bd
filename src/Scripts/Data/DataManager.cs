/*
 * Holds the session, the catalogs and the latest API results as public fields on one instance
 * reached through Instance. ApiController's callbacks overwrite these lists, and screens read them
 * through the lookups below. Name lookups return "" when nothing matches and product lookups
 * return null; each takes the first match. ModificarStock changes a product's count in place and
 * announces the new total through OnStockChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logica.Negocio;
using UnityEngine;

// Los datos de la sesión, los catálogos y lo que trae la API; las búsquedas por id y el stock.
public class DataManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null until this object has awakened.
    /// </summary>
    public static DataManager Instance;

    [Header("Sesión")]
    [Space]
    public Sucursal sucursalActual;
    public Caja CajaActual;
    public Credenciales Credenciales;

    [Header("Catálogos")]
    [Space]
    public List<Categoria> categorias = new List<Categoria>();
    public List<Marca> marcas = new List<Marca>();
    public List<Origen> origenes = new List<Origen>();
    public List<Sucursal> sucursales = new List<Sucursal>();
    public List<Plaza> plazas = new List<Plaza>();
    public List<TipoServicio> tiposServicios = new List<TipoServicio>();

    [Header("Respuestas de la API")]
    [Space]
    public List<ProductoResultado> productosVenta = new List<ProductoResultado>();
    public List<NegocioFacturaCargaViewModel> negociosConsultados = new List<NegocioFacturaCargaViewModel>();
    public List<Documento> documentos = new List<Documento>();
    public List<TotalesRecaudadosPorDiaViewModel> importesDelMesPorDia = new List<TotalesRecaudadosPorDiaViewModel>();
    public List<RetiroResultViewModel> retirosDelMes = new List<RetiroResultViewModel>();
    public List<HistorialCreditoResult> AbonosCredito = new List<HistorialCreditoResult>();
    public List<ClienteDeudorCreditoViewModel> ClientesConDeuda = new List<ClienteDeudorCreditoViewModel>();
    /// <summary>
    /// Filled by ConsultarHistorialCreditoRoutine's reply.
    /// </summary>
    public List<HistorialCreditoResult> HistorialCredito = new List<HistorialCreditoResult>();
    public List<int> productosFiltradosIds = new List<int>();

    [Header("Consultados")]
    [Space]
    public Cliente clienteConsultado;
    public Empresa EmpresaConsultada;
    public static DatosParticular ParticularConsultado;
    public CreditoCliente CreditoClienteConsultado;
    public Documento documentoConsultado;
    public Documento documentoParaImpresion;
    public AbonarCupoCreditoViewModel UltimoAbonoRegistrado;

    // idProducto, idUbicacionStock, nuevo total
    public event Action<int, int?, int> OnStockChanged;

    private void Awake()
    {
        Instance = this;
    }

    public string GetMarca(int id)
    {
        return marcas.Find(m => m.Id == id)?.Nombre ?? "";
    }

    public string GetNombreOrigenById(int id)
    {
        return origenes.Find(o => o.Id == id)?.Nombre ?? "";
    }

    public string GetCategoria(int id)
    {
        return categorias.Find(c => c.Id == id)?.Nombre ?? "";
    }

    public string GetSubcategoria(int idCategoria, int idSubcategoria)
    {
        // Returns "" when either the category or the subcategory is missing.
        return categorias.Find(c => c.Id == idCategoria)?.Subcategorias.Find(s => s.Id == idSubcategoria)?.Nombre ?? "";
    }

    public string ObtenerNombreSucursalPorId(int id)
    {
        return sucursales.Find(s => s.id == id)?.nombre ?? "";
    }

    public string ObtenerNombrePlazaPorIdSucursal(int idSucursal)
    {
        Sucursal sucursal = sucursales.Find(s => s.id == idSucursal);
        // Two steps: the branch's idPlaza, then the name of that plaza; "" if either is missing.
        return sucursal == null ? "" : plazas.Find(p => p.id == sucursal.idPlaza)?.nombre ?? "";
    }

    public Documento ObtenerDocumentoPorId(int id)
    {
        return documentos.Find(d => d.Id == id);
    }

    public string ObtenerCodigoInternoProductoPorId(int id)
    {
        // Unlike the name lookups, the product lookups return null, not "", for an unknown id.
        return productosVenta.Find(p => p.Id == id)?.CodigoInterno;
    }

    public string ObtenerDescripcionFacturaProductoPorId(int id)
    {
        return productosVenta.Find(p => p.Id == id)?.DescripcionProducto;
    }

    public decimal? ObtenerPrecioFinal(int id)
    {
        return productosVenta.Find(p => p.Id == id)?.Precio;
    }

    public decimal? ObtenerCostoFacturaNeto(int id)
    {
        return productosVenta.Find(p => p.Id == id)?.CostoFacturaNeto;
    }

    public int? ObtenerTotalStockPorId(int idProducto, int? idUbicacionStock)
    {
        // Both keys must match; a null idUbicacionStock matches only products whose
        // IdUbicacionStock is also null.
        return productosVenta.Find(p => p.Id == idProducto && p.IdUbicacionStock == idUbicacionStock)?.TotalStock;
    }

    // El carro toma (cantidad negativa) o devuelve unidades del stock.
    public void ModificarStock(int idProducto, int? idUbicacionStock, int cantidad)
    {
        ProductoResultado p = productosVenta.Find(x => x.Id == idProducto && x.IdUbicacionStock == idUbicacionStock);
        // An unknown product or location changes nothing and raises no event.
        if (p == null) return;
        // A null stock counts as 0. Example: 5 + (-2) = 3, and null + 3 = 3.
        p.TotalStock = p.TotalStock.GetValueOrDefault() + cantidad;
        OnStockChanged?.Invoke(idProducto, idUbicacionStock, p.TotalStock.Value);
    }
}
