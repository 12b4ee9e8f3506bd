/*
 * Row of a list showing number, code, plaza, branch and location name, with a background image and
 * an integer id stored through SetId.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class FilaUbicacion : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Codigo;
    public TMP_Text Plaza;
    public TMP_Text Sucursal;
    public TMP_Text NombreUbicacion;
    [SerializeField] public Image Background;

    int idStock;
    public void SetId(int _id)
    {
        idStock = _id;
    }
}
