/*
 * Pricing row for one product: each input handler parses its text into a field, rewrites the text
 * in es-CL format and recalculates. AutoCalcularValor rereads the percentage inputs and derives
 * the total cost and a tax-inclusive suggested price rounded up to the next thousand. The final
 * price follows a separate path: editing it only refreshes the net and 19% tax split in
 * CalcularIVAyNeto. The Set methods let a caller fill the row from code, and most getters reparse
 * the shown text, so callers read what is on screen.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaNegocioFactura : MonoBehaviour
{
    public TMP_Text Number_Text;
    public TMP_InputField CodInterno_Input;
    public TMP_InputField Descripcion_Input;
    public TMP_InputField PrecioUnitario_Input;
    public TMP_InputField flete_Input;
    public TMP_InputField credito_Input;
    public TMP_InputField leyRep_Input;
    public TMP_InputField CostoTotal_Input;
    public TMP_InputField margen_Input;
    public TMP_InputField variacion_Input;
    public TMP_InputField sugerido_Input;
    public TMP_InputField precioFinal_Input;
    public TMP_InputField flete_valor_Input;
    public TMP_InputField leyRep_valor_Input;
    public TMP_InputField PrecioFinalActual_Input;
    public TMP_InputField PrecioUnitarioAnterior_Input;

    /// <summary>
    /// Handed to Handler.navigation in AgregarNavegacion so the row's fields join the handler's
    /// keyboard navigation.
    /// </summary>
    public TMP_InputField[] Inputs;

    public int idProducto;
    public string codigoInterno;
    public string descripcion;
    decimal precioUnitario = 0;

    decimal precioSugerido;
    decimal precioFinal;
    decimal costoTotal;
    decimal flete_valor = 0;
    decimal leyrep_valor = 0;

    /// <summary>
    /// Percentages as plain numbers, so 2.5 means 2.5%; AutoCalcularValor overwrites them from the
    /// input texts on every run.
    /// </summary>
    float flete = 0;
    float leyrep = 0;
    float variacion = 0;
    float margen = 0;
    float credito = 0;
    decimal IVA = 0;
    decimal Neto = 0;
    public NegocioFacturaHandler Handler;
    [SerializeField] GameEventIntSO modificarNegocio;
    public void SetId(int _id)
    {
        idProducto = _id;
    }

    public void ModificarNegocio()
    {
        modificarNegocio.Raise(idProducto);
    }


    /// <summary>
    /// Registers this row's Inputs with the handler's navigation; Handler must be assigned first.
    /// </summary>
    public void AgregarNavegacion()
    {
        Handler.navigation.AgregarInputFields(Inputs);
    }
    /// <summary>
    /// Both '.' and ',' are removed before parsing, so a decimal part merges into the integer:
    /// "1.234,5" becomes 12345 and is shown as "12.345". Empty or non-numeric text sets 0.
    /// </summary>
    public void updatePrecioUnitario(string value)
    {
        decimal deci;
        if (decimal.TryParse(value.Replace(".", "").Replace(",", ""), out deci))
        {
            precioUnitario = deci;
            PrecioUnitario_Input.text = deci.ToString("N0", new CultureInfo("es-CL"));
        }
        else
        {
            precioUnitario = 0;
            PrecioUnitario_Input.text = "0";
        }
        AutoCalcularValor();
    }
    /// <summary>
    /// Besides setting the price, this locks the internal-code input, as SetCodigoInterno and
    /// SetDescripcion also do.
    /// </summary>
    public void SetPrecioUnitario(decimal value)
    {
        precioUnitario = value;
        PrecioUnitario_Input.text = value.ToString("N0", new CultureInfo("es-CL"));
        CodInterno_Input.readOnly = true;
        AutoCalcularValor();
    }

    public void SetFleteValor(decimal value)
    {
        flete_valor = value;
        flete_valor_Input.text = flete_valor.ToString("N0", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }
    /// <summary>
    /// AutoCalcularValor reparses flete_Input.text, so the value used is the one-decimal text: 2.57
    /// is shown as "2,6" and the cost then uses 2.6. The other percentage setters behave the same
    /// way.
    /// </summary>
    public void SetFletePorcentaje(decimal value)
    {
        flete = (float)value;
        flete_Input.text = value.ToString("N1", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }
    public void SetLeyRepValor(decimal value)
    {
        leyrep_valor = value;
        leyRep_valor_Input.text = leyrep_valor.ToString("N0", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }
    public void SetLeyRepPorcentaje(decimal value)
    {
        leyrep = (float)value;
        leyRep_Input.text = value.ToString("N1", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }
    public void SetCreditoPorcentaje(decimal value)
    {
        credito = (float)value;
        credito_Input.text = value.ToString("N1", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }
    public void SetVariacionPorcentaje(decimal value)
    {
        variacion = (float)value;
        variacion_Input.text = value.ToString("N1", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }

    public void SetCodigoInterno(string cod)
    {
        codigoInterno = cod;
        CodInterno_Input.text = codigoInterno;
        CodInterno_Input.readOnly = true;


    }
    public void SetDescripcion(string desc)
    {
        descripcion = desc;
        Descripcion_Input.text = descripcion;
        CodInterno_Input.readOnly = true;
    }

    /// <summary>
    /// es-CL parsing treats ',' as the decimal separator and '.' as a group separator, so "2,5"
    /// gives 2.5 but "2.5" gives 25. Unparsable text resets to 0 and shows "0,0".
    /// </summary>
    public void updateFlete(string value)
    {
        float valor;
        if (float.TryParse(value, NumberStyles.Any, new CultureInfo("es-CL"), out valor))
        {
            flete = valor;
            flete_Input.text = valor.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            flete = 0;
            flete_Input.text = "0,0";
        }
        AutoCalcularValor();
    }

    public void updateLeyRep(string value)
    {
        float valor;
        if (float.TryParse(value, NumberStyles.Any, new CultureInfo("es-CL"), out valor))
        {
            leyrep = valor;
            leyRep_Input.text = valor.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            leyrep = 0;
            leyRep_Input.text = "0,0";
        }
        AutoCalcularValor();
    }

    public void updateCredito(string value)
    {
        float valor;
        if (float.TryParse(value, NumberStyles.Any, new CultureInfo("es-CL"), out valor))
        {
            credito = valor;
            credito_Input.text = valor.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            credito = 0;
            credito_Input.text = "0,0";
        }
        AutoCalcularValor();
    }

    public void updateMargen(string value)
    {
        float valor;
        if (float.TryParse(value, NumberStyles.Any, new CultureInfo("es-CL"), out valor))
        {
            margen = valor;
            margen_Input.text = valor.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            margen = 0;
            margen_Input.text = "0,0";
        }
        AutoCalcularValor();
    }

    public void updateVariacion(string value)
    {
        float valor;
        if (float.TryParse(value, NumberStyles.Any, new CultureInfo("es-CL"), out valor))
        {
            variacion = valor;
            variacion_Input.text = valor.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            variacion = 0;
            variacion_Input.text = "0,0";
        }
        AutoCalcularValor();
    }


    /// <summary>
    /// Fixed freight amount in pesos, added to the cost after the percentages are applied.
    /// </summary>
    public void updateFleteValor(string text)
    {
        UpdateNumericFieldWithCaret(text, ref flete_valor, flete_valor_Input);
        AutoCalcularValor();
    }

    public void updateLeyRepValor(string text)
    {
        UpdateNumericFieldWithCaret(text, ref leyrep_valor, leyRep_valor_Input);
        AutoCalcularValor();
    }

    /// <summary>
    /// The final price does not feed the cost or the suggestion; it only refreshes IVA and Neto.
    /// </summary>
    public void updatePrecioFinal(string text)
    {
        UpdateNumericFieldWithCaret(text, ref precioFinal, precioFinal_Input);
        CalcularIVAyNeto();
    }

    /// <summary>
    /// Treats precioFinal as tax-inclusive: 119.000 splits into Neto 100.000 and IVA 19.000. Neto
    /// is left unrounded and IVA is the remainder, so the two always add up to precioFinal. A zero
    /// or negative price sets both to 0.
    /// </summary>
    public void CalcularIVAyNeto()
    {
        decimal IVArate = 0.19m;
        if (precioFinal <= 0)
        {
            Neto = 0;
            IVA = 0;
            return;
        }

        Neto = precioFinal / (1 + IVArate);
        IVA = precioFinal - Neto;
    }
    public void AutoCalcularValor()
    {
        // Refreshes precioUnitario from the displayed text before it is used.
        GetPrecioUnitario();

        // The TryParse results are ignored; text that fails to parse gives 0 for that percentage.
        float.TryParse(flete_Input.text, NumberStyles.Any, new CultureInfo("es-CL"), out float fleteP);
        flete = fleteP;

        float.TryParse(leyRep_Input.text, NumberStyles.Any, new CultureInfo("es-CL"), out float leyRepP);
        leyrep = leyRepP;

        float.TryParse(credito_Input.text, NumberStyles.Any, new CultureInfo("es-CL"), out float creditoP);
        credito = creditoP;

        float.TryParse(margen_Input.text, NumberStyles.Any, new CultureInfo("es-CL"), out float margenP);
        margen = margenP;

        float.TryParse(variacion_Input.text, NumberStyles.Any, new CultureInfo("es-CL"), out float variacionP);
        variacion = variacionP;

        // Percentages add up and are applied once, and the fixed amounts are added after them;
        // margen is not part of the cost. Example: price 10.000 with 5+2+1+2 = 10% gives 11.000,
        // plus freight 500 gives 11.500.
        costoTotal = precioUnitario * (1 + (decimal)(flete + credito + leyrep + variacion) / 100) + flete_valor + leyrep_valor;

        CostoTotal_Input.text = costoTotal.ToString("N0", new CultureInfo("es-CL"));

        decimal IVArate = 0.19m;

        // Margin and 19% IVA, then rounded up to a thousand: 11.500 × 1,3 × 1,19 = 17.790,5, which
        // becomes 18.000.
        precioSugerido = costoTotal * (1 + (decimal)margen / 100) * (1 + IVArate);
        precioSugerido = Math.Ceiling(precioSugerido / 1000) * 1000;

        // The suggested field stays read-only for the user once its text is written.
        sugerido_Input.readOnly = false;
        sugerido_Input.text = precioSugerido.ToString("N0", new CultureInfo("es-CL"));
        sugerido_Input.readOnly = true;
    }

    /// <summary>
    /// Same separator stripping as updatePrecioUnitario; if the text does not parse, the last
    /// stored value is returned. GetPrecioFinal, GetFleteValor and GetLeyRepValor work the same
    /// way.
    /// </summary>
    public decimal GetPrecioUnitario()
    {
        decimal deci;
        if (decimal.TryParse(PrecioUnitario_Input.text.Replace(".", "").Replace(",", ""), out deci))
        {
            precioUnitario = deci;
        }
        return precioUnitario;
    }

    public decimal GetPrecioFinal()
    {
        decimal deci;
        if (decimal.TryParse(precioFinal_Input.text.Replace(".", "").Replace(",", ""), out deci))
        {
            precioFinal = deci;
        }
        return precioFinal;
    }

    public decimal GetFleteValor()
    {
        decimal deci;
        if (decimal.TryParse(flete_valor_Input.text.Replace(".", "").Replace(",", ""), out deci))
        {
            flete_valor = deci;
        }
        return flete_valor;
    }

    public decimal GetLeyRepValor()
    {
        decimal deci;
        if (decimal.TryParse(leyRep_valor_Input.text.Replace(".", "").Replace(",", ""), out deci))
        {
            leyrep_valor = deci;
        }
        return leyrep_valor;
    }

    /// <summary>
    /// The cost is reparsed from its N0 text, so it comes back as a whole number: a cost of
    /// 11.500,4 is shown as "11.500" and returned as 11500.
    /// </summary>
    public decimal GetCostoTotal()
    {
        decimal deci;
        if (decimal.TryParse(CostoTotal_Input.text.Replace(".", "").Replace(",", ""), out deci))
        {
            costoTotal = deci;
        }
        return costoTotal;
    }

    /// <summary>
    /// Holds the value from the last CalcularIVAyNeto run and is 0 until the final price has been
    /// edited or loaded from the suggestion. GetNeto works the same way.
    /// </summary>
    public decimal GetIVA()
    {
        return IVA;
    }

    public decimal GetNeto()
    {
        return Neto;
    }

    /// <summary>
    /// The percentage getters return the stored fields from the last parse, with no reparse of the
    /// text.
    /// </summary>
    public float GetFletePorcentaje()
    {
        return flete;
    }

    public float GetCreditoPorcentaje()
    {
        return credito;
    }

    public float GetLeyRepPorcentaje()
    {
        return leyrep;
    }

    public float GetVariacionPorcentaje()
    {
        return variacion;
    }

    /// <summary>
    /// Keeps only the digits, so separators and any decimals are dropped: "12,5" reads as 125.
    /// Empty text, or more digits than a long can hold, makes TryParse fail, which sets 0 and puts
    /// the caret after that zero.
    /// </summary>
    private void UpdateNumericFieldWithCaret(string text, ref decimal field, TMP_InputField inputField)
    {
        int oldCaretPosition = inputField.stringPosition;

        string digitsOnly = "";
        foreach (char c in text)
        {
            if (char.IsDigit(c))
                digitsOnly += c;
        }

        if (long.TryParse(digitsOnly, out long parsedValue))
        {
            field = parsedValue;
            string formatted = field.ToString("N0", new CultureInfo("es-CL"));

            // Ajustar la posición del caret: queda tras los mismos dígitos que tenía delante
            int digitosAntes = 0;
            for (int i = 0; i < oldCaretPosition && i < text.Length; i++)
                if (char.IsDigit(text[i])) digitosAntes++;

            inputField.text = formatted;
            int newCaretPosition = 0;
            // Example: typing into "1234" with the caret at 2 counts 2 digits; in "1.234" the walk
            // passes '1', '.' and '2' and stops at 3, right after "1.2".
            while (digitosAntes > 0 && newCaretPosition < formatted.Length)
                if (char.IsDigit(formatted[newCaretPosition++])) digitosAntes--;

            // Asegurarse de que el caret esté dentro del rango válido
            inputField.stringPosition = Mathf.Clamp(newCaretPosition, 0, inputField.text.Length);
        }
        else
        {
            field = 0;
            inputField.text = "0";
            inputField.stringPosition = 1;
        }
    }
    /// <summary>
    /// Copies the current suggestion into the final price and refreshes the tax split; the
    /// suggestion must already be calculated.
    /// </summary>
    public void CargarSugeridoComoPrecioFinal()
    {
        precioFinal = precioSugerido;
        precioFinal_Input.text = precioSugerido.ToString("N0", new CultureInfo("es-CL"));
        CalcularIVAyNeto();
    }

    /// <summary>
    /// Null and zero both mean no current price and show "No Existente". The field is read-only
    /// again afterwards. MostrarPrecioUnitarioAnterior follows the same rule.
    /// </summary>
    public void MostrarPrecioFinalActual(decimal? valor)
    {
        PrecioFinalActual_Input.readOnly = false;

        if (valor != null && valor != 0)
        {
            PrecioFinalActual_Input.text = ((decimal)valor).ToString("N0", new CultureInfo("es-CL"));
        }
        else
        {
            PrecioFinalActual_Input.text = "No Existente";
        }
        PrecioFinalActual_Input.readOnly = true;
    }
    public void MostrarPrecioUnitarioAnterior(decimal? valor)
    {
        PrecioUnitarioAnterior_Input.readOnly = false;

        if (valor != null && valor != 0)
        {
            PrecioUnitarioAnterior_Input.text = ((decimal)valor).ToString("N0", new CultureInfo("es-CL"));
        }
        else
        {
            PrecioUnitarioAnterior_Input.text = "No Existente";
        }
        PrecioUnitarioAnterior_Input.readOnly = true;
    }

}
