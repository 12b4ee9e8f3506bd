/*
 * Confirmation dialog that forwards Accept or Cancel to the callbacks on a shared
 * GameEventConfirmacionSO and then hides itself. Every enable resets the text to a default
 * question and disables the toggle component, so a caller wanting another message must call
 * MostrarMensaje after activating it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ModalConfirmacionUI : MonoBehaviour
{
    [Header("Referencias UI")]
    public TMP_Text mensajeTexto;
    public Button botonAceptar;
    public Button botonCancelar;
    public Toggle check;

    [Header("Evento Modal Confirmación")]
    public GameEventConfirmacionSO eventoConfirmacion;

    private void OnEnable()
    {
        check.enabled = false;
        botonAceptar.onClick.AddListener(Aceptar);
        botonCancelar.onClick.AddListener(Cancelar);
        MostrarMensaje("¿Estás seguro que deseas continuar?");
    }

    private void OnDisable()
    {
        botonAceptar.onClick.RemoveListener(Aceptar);
        botonCancelar.onClick.RemoveListener(Cancelar);
    }

    public void MostrarMensaje(string mensaje)
    {
        mensajeTexto.text = mensaje;
    }

    private void Aceptar()
    {
        eventoConfirmacion.OnConfirm?.Invoke();
        // Deactivating runs OnDisable, which unhooks both buttons until the next enable.
        gameObject.SetActive(false);
    }

    private void Cancelar()
    {
        eventoConfirmacion.OnCancel?.Invoke();
        gameObject.SetActive(false);
    }
}
