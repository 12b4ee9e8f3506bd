using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

// Los pagos de la venta: una FilaImporte por pago; los totales muestran lo pagado y lo que falta del total del carro.
public class PagoHandler : MonoBehaviour
{
    public FilaImporte filaImporte;
    public Transform ImportesTransform;
    public PosHandler POS;
    [SerializeField] private TMP_Text TotalPagado_Text;
    [SerializeField] private TMP_Text Restante_Text;

    private List<FilaImporte> importes = new List<FilaImporte>();

    public void AgregarImporte()
    {
        importes.Add(Instantiate(filaImporte, ImportesTransform));
        CalcularTotales();
    }

    public void RemoverImporte(FilaImporte fila)
    {
        importes.Remove(fila);
        Destroy(fila.gameObject);
        CalcularTotales();
    }

    public void CalcularTotales()
    {
        decimal pagado = importes.Sum(i => i.GetAbono());
        TotalPagado_Text.text = pagado.ToString("N0", new CultureInfo("es-CL"));
        Restante_Text.text = (POS.Total - pagado).ToString("N0", new CultureInfo("es-CL"));
    }
}
