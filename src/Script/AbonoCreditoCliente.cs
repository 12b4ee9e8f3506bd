/*
 * Shows how much of a customer's credit is in use and records a payment against it. On enable it
 * clears the form, takes the credit being consulted from DataManager and shows the used amount.
 * Abonar runs ValidarAbonoCredito, which fills the shared Abono view model from the comment and
 * amount fields and the current cashier and branch. A valid payment is stored as the last
 * registered one and sent through ApiController; otherwise the collected warnings go to the Modal
 * event. Validation reads creditoCliente, so OnEnable must run first.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AbonoCreditoCliente : MonoBehaviour
{
    [Header("Datos del Cliente")]
    [Space]
    [SerializeField]
    private TMP_Text DeudaTotal;
    [SerializeField] private Campo Comentario_field;
    [SerializeField] private Campo Abono_field;
    [SerializeField] private Campo[] Campos;
    /// <summary>
    /// One instance is reused for every attempt, so a comment saved in an earlier attempt stays
    /// here until a new non-empty one replaces it.
    /// </summary>
    private AbonarCupoCreditoViewModel Abono = new AbonarCupoCreditoViewModel();
    private CreditoCliente creditoCliente;
    private System.Globalization.CultureInfo cultura = new System.Globalization.CultureInfo("es-CL");
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    string warning;


    private void OnEnable()
    {
        LimpiarFormulario();
        creditoCliente = DataManager.Instance.CreditoClienteConsultado;
        PopulateData();
    }
    public void PopulateData()
    {
        decimal deuda = creditoCliente.CupoUtilizado;

        // Math.Round on a decimal rounds half to even, so 1500.5 shows as "1.500" under es-CL
        // grouping.
        DeudaTotal.text = Math.Round(deuda).ToString("N0",cultura);     
    }

    public void Abonar()
    {
        if (ValidarAbonoCredito())
        {
            DataManager.Instance.UltimoAbonoRegistrado = Abono;
            ApiController.Instance.AbonarCupoCredito(Abono);
        }
        else
        {
            // Each warning piece ends in "," or ", ", so trailing spaces and commas are cut before
            // the final period.
            warning = warning.TrimEnd(' ', ',') + ".";
            Modal.Raise(warning);
        }
    }

    public bool ValidarAbonoCredito()
    {
        bool valid = true;
        // Reset on each call so messages from a previous attempt do not pile up.
        warning = "Revisar los siguientes valores : ";

        string comentario = Comentario_field.GetInput();
        string textoAbono = Abono_field.GetValue();


        // Validar si el comentario está vacío
        if (comentario != "")
        {
            Abono.Comentario = comentario;
        }
        else
        {
            warning += " Debe ingresar el comprobante y medio de pago,";
            valid = false;
        }

        // Validar el monto del abono, que está en string
        if (textoAbono != "")
        {
            // The result of this first parse is ignored; on failure TryParse leaves Monto at 0,
            // and the checks below decide validity.
            decimal.TryParse(textoAbono, out Abono.Monto);
        }
        else
        {
            // An empty amount is reported only here, because the later else-if also requires the
            // text to be non-empty.
            warning += "El monto del cupo no es valido,";
            valid = false;
        }

        decimal montoAbono;

        // Whitespace-only text is not "" and so passes the first check, but it fails here and is
        // reported as not valid in the else-if.
        if (!string.IsNullOrWhiteSpace(textoAbono) && decimal.TryParse(textoAbono, out montoAbono))
        {
            // Validar que no supere la deuda actual
            if (montoAbono > creditoCliente.CupoUtilizado)
            {
                warning += $"El abono no puede superar la deuda actual de ${creditoCliente.CupoUtilizado:N0}, ";
                valid = false;
            }
            else if (montoAbono <= 0)
            {
                warning += "El monto debe ser mayor que cero, ";
                valid = false;
            }
            else
            {
                Abono.Monto = montoAbono;
            }
        }
        else if (textoAbono != "")
        {
            warning += "El monto del cupo no es válido, ";
            valid = false;
        }

        // The IDs are set even when validation fails.
        Abono.IdCredito = creditoCliente.IdCredito;
        Abono.IdCajero = DataManager.Instance.Credenciales.id;
        Abono.IdSucursal = DataManager.Instance.sucursalActual.id;

        return valid;
    }

    public void LimpiarFormulario()
    {
        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }

    }
}
