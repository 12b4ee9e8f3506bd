/*
 * One payment line of a sale. It holds the receipt text, the dropdown payment type and the amount
 * paid. Changes to the type or the amount make PagoHandler recalculate totals, and the handler
 * reads the values back through the getters. EliminarFila asks the handler to remove this row.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

public class FilaImporte : MonoBehaviour
{
    private string comprobante = "";
    private int tipoPago;
    private decimal abono;

    public TMP_InputField ComprobanteInput;
    public TMP_InputField AbonoInput;
    public TMP_Dropdown TipoPago;
    public PagoHandler PagoHandler;

    private void Awake()
    {
        abono = 0;
        comprobante = "";
        tipoPago = 0;
    }
    /// <summary>
    /// Clears only the shown texts. The stored comprobante, tipoPago and abono are reset in Awake
    /// alone.
    /// </summary>
    private void OnEnable()
    {
        ComprobanteInput.text = "";
        AbonoInput.text = "";


    }
    public void OnDropdownTipoPagoChange(int _tipoPago)
    {
        this.tipoPago = _tipoPago;
        Debug.Log("Tipo Pago : " + tipoPago);
        PagoHandler.CalcularTotales();
    }
    /// <summary>
    /// The dropdown index starts at 0, so the first option is returned as 1.
    /// </summary>
    public int GetTipoPago()
    {
        return tipoPago + 1;
    }
    public string GetComprovante()
    {
        return comprobante;
    }
    public decimal GetAbono()
    {
        return abono;
    }
    public void UpdateComprobante(string text)
    {
        comprobante = text;
    }
    /// <summary>
    /// Same digit-only parsing and caret handling as the pricing row: "1234" with the caret at 4
    /// becomes "1.234" with the caret at the end. Totals are recalculated even when parsing fails
    /// and the amount drops to 0.
    /// </summary>
    public void UpdateAbono(string text)
    {
        int originalCaretPos = AbonoInput.stringPosition;

        string digitsOnly = "";
        foreach (char c in text)
        {
            if (char.IsDigit(c))
                digitsOnly += c.ToString();
        }

        if (long.TryParse(digitsOnly, out long parsedValue))
        {
            abono = parsedValue;
            string formatted = parsedValue.ToString("N0", new CultureInfo("es-CL"));

            // Contamos los dígitos que había delante del caret
            int digitosAntes = 0;
            for (int i = 0; i < originalCaretPos && i < text.Length; i++)
                if (char.IsDigit(text[i])) digitosAntes++;

            AbonoInput.text = formatted;

            // Ajustamos el caret para no mover el cursor al escribir: queda tras los mismos dígitos
            int newCaretPos = 0;
            while (digitosAntes > 0 && newCaretPos < formatted.Length)
                if (char.IsDigit(formatted[newCaretPos++])) digitosAntes--;
            AbonoInput.stringPosition = Mathf.Clamp(newCaretPos, 0, AbonoInput.text.Length);
        }
        else
        {
            abono = 0;
            AbonoInput.text = "0";
        }

        PagoHandler.CalcularTotales();
    }


    /// <summary>
    /// Does nothing when no PagoHandler is assigned.
    /// </summary>
    public void EliminarFila()
    {
        if (PagoHandler != null)
        {
            PagoHandler.RemoverImporte(this);
        }
    }




}
