/*
 * Keeps the sale cart in itemsEnCarro and keeps DataManager's stock in step with it: each product
 * unit that enters the cart is taken from stock through ModificarStock, and each unit that leaves
 * is given back, while service lines touch no stock. Every change ends in ListarItems, which
 * rebuilds the FilaItem rows, recomputes Total and raises ActualizarTotales.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

// El carro de la venta: cada item en una FilaItem; las unidades se toman y se devuelven al stock en DataManager.
public class PosHandler : MonoBehaviour
{
    public FilaItem filaItem;
    public Transform ItemsTransform;
    [SerializeField] private TMP_Text Total_Text;
    [SerializeField] private GameEventSO ActualizarTotales;
    public Color oddColor;
    public Color evenColor;

    private List<Item> itemsEnCarro = new List<Item>();

    public decimal Total { get; private set; }

    // Receptor de AgregarProductoACarro (FilaProductoVenta).
    public void AgregarProductoACarro(int idProducto, int idUbicacionStock)
    {
        // Adding a product that is already in the cart from the same location bumps that line's
        // quantity instead of adding a new line.
        Item item = itemsEnCarro.Find(i => i.IdTipoItem == 1 && i.Codigo == idProducto && i.IdUbicacionStock == idUbicacionStock);
        if (item != null)
        {
            IncrementarCantidad(1, idProducto, idUbicacionStock);
            return;
        }

        // Precondition: the product must be in DataManager.Instance.productosVenta, since its
        // entry supplies the line's code, description, price and location name.
        ProductoResultado p = DataManager.Instance.productosVenta.Find(x => x.Id == idProducto);
        itemsEnCarro.Add(new Item
        {
            Codigo = idProducto,
            CodigoInterno = p.CodigoInterno,
            Descripcion = p.DescripcionProducto,
            PrecioUnitario = p.Precio,
            IdTipoItem = 1,
            IdUbicacionStock = idUbicacionStock,
            NombreUbicacion = p.NombreUbicacion,
            Cantidad = 1
        });
        DataManager.Instance.ModificarStock(idProducto, idUbicacionStock, -1);
        ListarItems();
    }

    public void CargarListaCotizacion(ListaItem lista)
    {
        // ToList copies the cart because RemoverItem removes from itemsEnCarro while this loop
        // runs; each removal gives its units back to stock before the quotation's units are taken.
        foreach (Item i in itemsEnCarro.ToList())
        {
            RemoverItem(i);
        }
        foreach (Item i in lista.Items)
        {
            // The quotation's Item objects join the cart as they are, without copies, so later
            // quantity changes act on those same objects.
            itemsEnCarro.Add(i);
            if (i.IdTipoItem == 1) DataManager.Instance.ModificarStock(i.Codigo.Value, i.IdUbicacionStock, -i.Cantidad);
        }
        ListarItems();
    }

    public void IncrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
    {
        Item item = BuscarItem(tipo, idItem, idUbicacionStock);
        item.Cantidad++;
        if (tipo == 1) DataManager.Instance.ModificarStock(idItem, idUbicacionStock, -1);
        ListarItems();
    }

    public void DecrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
    {
        Item item = BuscarItem(tipo, idItem, idUbicacionStock);
        item.Cantidad--;
        if (tipo == 1) DataManager.Instance.ModificarStock(idItem, idUbicacionStock, 1);
        ListarItems();
    }

    public void RemoverItem(Item item)
    {
        itemsEnCarro.Remove(item);
        if (item.IdTipoItem == 1) DataManager.Instance.ModificarStock(item.Codigo.Value, item.IdUbicacionStock, item.Cantidad);
        ListarItems();
    }

    private Item BuscarItem(int tipo, int idItem, int? idUbicacionStock)
    {
        return itemsEnCarro.Find(i => i.IdTipoItem == tipo && i.Codigo == idItem && i.IdUbicacionStock == idUbicacionStock);
    }

    public void ListarItems()
    {
        // Starts at 1, so child 0 is left in place; the other children are earlier rows, which are
        // rebuilt below from itemsEnCarro.
        for (int i = 1; i < ItemsTransform.childCount; i++)
        {
            Destroy(ItemsTransform.GetChild(i).gameObject);
        }

        for (int i = 0; i < itemsEnCarro.Count; i++)
        {
            Item item = itemsEnCarro[i];
            FilaItem fila = Instantiate(filaItem, ItemsTransform);
            fila.thisItem = item;
            fila.cantidadItem = item.Cantidad;
            // This is the stock left at this location after the cart's units were taken; a null
            // from DataManager shows as 0.
            fila.stockDisponible = DataManager.Instance.ObtenerTotalStockPorId(item.Codigo.Value, item.IdUbicacionStock) ?? 0;
            fila.CodInterno.text = item.CodigoInterno;
            fila.Descripcion.text = item.Descripcion;
            fila.PrecioUnitario.text = item.PrecioUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
            fila.Tipo.text = item.IdTipoItem == 1 ? "Producto" : "Servicio";
            fila.Ubicacion.text = item.NombreUbicacion ?? "N/A";
            fila.cantidad.text = item.Cantidad.ToString();
            fila.OnIncrement = IncrementarCantidad;
            fila.OnDecrement = DecrementarCantidad;
            fila.OnRemoverItem = RemoverItem;
            fila.CalcularValor();
            fila.Background.color = (i % 2 == 0) ? evenColor : oddColor;
        }

        // Example: 2 units at 1500 and 1 unit at 990 give a Total of 3990;
        // PagoHandler.CalcularTotales subtracts the payments from this Total.
        Total = itemsEnCarro.Sum(i => i.Cantidad * i.PrecioUnitario);
        Total_Text.text = Total.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        ActualizarTotales.Raise();
    }
}
