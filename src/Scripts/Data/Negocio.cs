using System.Collections.Generic;

namespace Logica.Negocio
{
    // Un negocio de factura de compra: lo que se carga y, con su Margen, el último negocio de un producto.
    public class NegocioFacturaCargaViewModel
    {
        public int IdProducto;
        public int IdSucursal;
        public decimal Flete;
        public float? FletePorcentaje;
        public decimal LeyRep;
        public float? LeyRepPorcentaje;
        public float? CreditoPorcentaje;
        public float? VariacionPorcentaje;
        public decimal CostoFacturaNeto;
        public decimal CostoTotal;
        public decimal PrecioFinal;
        public decimal Iva;
        public decimal Neto;
        public float? Margen;
    }

    public class NegociosPorSucursalYProductosViewModel
    {
        public int IdSucursal;
        public List<int> IdProductos = new List<int>();
    }
}
