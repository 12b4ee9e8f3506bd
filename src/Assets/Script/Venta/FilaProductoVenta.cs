/*
 * Product search row that keeps its stock figure current. While enabled it listens to
 * DataManager.OnStockChanged. An event for the same product and stock location reloads the count
 * and flashes the background yellow for 0.2 seconds. Adding to the cart is raised with product and
 * location ids only when the cached stock is positive; otherwise a modal message is raised.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaProductoVenta : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text CodInterno;
    public TMP_Text CodProveedor;
    public TMP_Text Descripcion;
    public TMP_Text Marca;
    public TMP_Text Subgrupo;
    public TMP_Text NParte;
    public TMP_Text Medida;
    public TMP_Text Stock;
    public TMP_Text Ubicacion;
    public TMP_Text Precio;

    [SerializeField] public Image Background;
    [SerializeField] GameEventIntIntSO AgregarProductoACarro;
    [SerializeField] GameEventIntSO VistaDetalle;
    public GameEventStringSO Modal;

    public int StockAmount;
    int idProducto;

    int idUbicacionStock;
    Color? colorAntesDelDestello;
    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps hidden rows from reacting to stock
    /// changes.
    /// </summary>
    private void OnEnable()
    {
        DataManager.Instance.OnStockChanged += HandleStockChanged;
    }

    private void OnDisable()
    {
        DataManager.Instance.OnStockChanged -= HandleStockChanged;
    }
    public void SetId(int _id)
    {
        idProducto = _id;
    }

    public void SetIdUbicacionStock(int _id)
    {
        idUbicacionStock = _id;
    }
    public void VerVistaDetalle()
    {
        VistaDetalle.Raise(idProducto);
    }

    public void AgregarProducto()
    {
        // Checks the cached StockAmount, which changes only in UpdateStockAmount.
        if (StockAmount > 0)
            AgregarProductoACarro.Raise(idProducto, idUbicacionStock);
        else Modal.Raise($"Stock Insuficiente");
    }

    public void UpdateStockAmount()
    {
        // The cast needs a non-null total from DataManager.
        StockAmount = (int)DataManager.Instance.ObtenerTotalStockPorId(idProducto, idUbicacionStock);
        Stock.text = StockAmount.ToString();
        Stock.ForceMeshUpdate();
    }


    /// <summary>
    /// A null location never matches this row. The total is re-read from DataManager instead of
    /// being taken from nuevoTotal.
    /// </summary>
    private void HandleStockChanged(int productoId, int? ubicacion, int nuevoTotal)
    {

        if (productoId != idProducto) return;
        if (ubicacion != idUbicacionStock) return;
        UpdateStockAmount();
        StartCoroutine(FlashBackground());
    }

    IEnumerator FlashBackground()
    {
        // ??= keeps the first saved colour when flashes overlap. A second flash within 0.2 seconds
        // still restores the original colour, not yellow.
        Color original = colorAntesDelDestello ??= Background.color;
        Background.color = Color.yellow;
        yield return new WaitForSeconds(0.2f);
        Background.color = original;
        colorAntesDelDestello = null;
    }





}
