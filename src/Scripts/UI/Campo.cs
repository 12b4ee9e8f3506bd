using System.Linq;
using TMPro;
using UnityEngine;

// Un campo de formulario. GetInput da el texto; GetValue el valor: en un campo numérico solo sus dígitos
// (y el signo), sin los puntos de miles.
public class Campo : MonoBehaviour
{
    [SerializeField] private TMP_InputField input;
    [SerializeField] private bool numerico;

    public string GetInput()
    {
        return input.text.Trim();
    }

    public string GetValue()
    {
        string texto = input.text.Trim();
        return numerico ? new string(texto.Where(c => char.IsDigit(c) || c == '-').ToArray()) : texto;
    }

    public void SetInput(string valor)
    {
        input.text = valor;
    }

    public void LimpiarInput()
    {
        input.text = "";
    }
}
