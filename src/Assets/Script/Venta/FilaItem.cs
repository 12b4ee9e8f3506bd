/*
 * Cart line for a product or service taken from thisItem. Increment, decrement and removal do not
 * change the row itself; they call delegates set by the owner, passing the item's type, code and
 * stock location. The discount search raises a product or service event depending on the item
 * type. CalcularValor shows quantity times unit price.
 */
using System.Globalization;
using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class FilaItem : MonoBehaviour
{
    public TMP_Text CodInterno;
    public TMP_Text Descripcion;
    public TMP_Text PrecioUnitario;
    public TMP_Text Descuento;
    public TMP_Text Tipo;
    public TMP_Text DescuentoTotal;
    public TMP_Text Ubicacion;
    public TMP_InputField cantidad;
    public TMP_Text Valor;
    /// <summary>
    /// The quantity this row uses for its value and for the decrement check; it starts at 1.
    /// </summary>
    public int cantidadItem = 1;
    public int stockDisponible;
    [SerializeField] GameEventSO ActualizarTotales;
    [SerializeField] public Image Background;
    public Item thisItem;
    public RemoverItemDelegate OnRemoverItem;
    public IncremenetarCantidadDelegate OnIncrement;
    public DecrementarCantidadDelegate OnDecrement;
    public ActualizarValorDelegate OnActualizarValor;
    public ActualizarDesripcionDelegate OnActualizarDesripcion;
    [SerializeField] GameEventIntSO BuscarDescuentoProducto;
    [SerializeField] GameEventIntSO BuscarDescuentoServicio;
    public GameEventStringSO Modal;
    public delegate void ActualizarDesripcionDelegate(Item _item, string valor);
    public delegate void ActualizarValorDelegate(Item _item, int valor);

    public delegate void DecrementarCantidadDelegate(int tipo, int idItem, int? idUbicacionStock);

    public delegate void IncremenetarCantidadDelegate(int tipo, int idItem, int? idUbicacionStock);

    public delegate void RemoverItemDelegate(Item item);
    public Button boorarBoton;
    public Button descuentoBoton;
    public Button incrementBoton;
    public Button decrementBoton;

    /// <summary>
    /// Disables the four action buttons; the quantity input is left as it is.
    /// </summary>
    public void BloquearEdicion()
    {
        boorarBoton.interactable = false;
        descuentoBoton.interactable = false;
        incrementBoton.interactable = false;
        decrementBoton.interactable = false;
    }

    public void IncrementarCantidad()
    {
        // A null stock result fails the > 0 comparison, so it is reported as insufficient.
        // thisItem.Codigo must have a value.
        int? stock = DataManager.Instance.ObtenerTotalStockPorId(thisItem.Codigo.Value, thisItem.IdUbicacionStock);
        if (stock > 0)
        {
            OnIncrement?.Invoke(thisItem.IdTipoItem, thisItem.Codigo.Value, thisItem.IdUbicacionStock);
        }
        else
        {
            Modal.Raise($"Stock insuficiente");
        }

    }
    public void DecrementarCantidad()
    {
        // At quantity 1 nothing happens; removing the line goes through RemoverItem.
        if (cantidadItem > 1)
        {
            OnDecrement?.Invoke(thisItem.IdTipoItem, thisItem.Codigo.Value, thisItem.IdUbicacionStock);
        }
    }

    public void RemoverItem()
    {
        OnRemoverItem?.Invoke(thisItem);
    }

    public void BuscarDescuentos()
    {
        // Type 1 means product and type 2 means service; any other type raises nothing.
        if (thisItem.IdTipoItem == 1)
        {
            BuscarDescuentoProducto.Raise(thisItem.Codigo.Value);
        }
        else if (thisItem.IdTipoItem == 2)
        {
            BuscarDescuentoServicio.Raise(thisItem.Codigo.Value);
        }

    }

    public void CalcularValor()
    {
        // Uses cantidadItem, not the text of the cantidad input: 3 × 1.500 shows "4.500".
        decimal cantidad = cantidadItem;
        decimal precioUnitario = thisItem.PrecioUnitario;
        decimal valor = cantidad * precioUnitario;
        Valor.text = valor.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }


}
