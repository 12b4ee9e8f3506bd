using System;
using System.Globalization;
using TMPro;
using UnityEngine;

// Selector de fecha: la fecha escrita como dd-MM-yyyy (o MM-yyyy para un mes); vacío es hoy.
public class DatePicker : MonoBehaviour
{
    [SerializeField] private TMP_InputField fecha_Input;

    public DateTime GetSelectedDate()
    {
        string[] formatos = { "dd-MM-yyyy", "d-M-yyyy", "MM-yyyy", "M-yyyy" };
        return DateTime.TryParseExact(fecha_Input.text.Trim(), formatos, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fecha)
            ? fecha
            : DateTime.Today;
    }

    public int GetSelectedMonth()
    {
        return GetSelectedDate().Month;
    }

    public int GetSelectedYear()
    {
        return GetSelectedDate().Year;
    }
}
