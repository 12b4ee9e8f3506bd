/*
 * Runs a screen for creating and renaming service categories. When enabled, it fills a searchable
 * dropdown from the categories held in DataManager, clears the input fields and listens for
 * selection changes, copying the chosen category's name into the rename field. Two panel toggles
 * switch between the create and rename forms. Each submit first rebuilds the shared
 * AltaCatServicio model and warning text through its validator. It then either sends the model
 * through ApiController or raises the accumulated warning on the Modal event.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using ZXing;

public class VistaCategoriaServicios : MonoBehaviour
{
    [SerializeField] private DropdownControllerWithSearch CategoriaDropdown;
    [SerializeField] private Campo NombreModificaCategoria_field;
    [SerializeField] private Campo NombreCategoriaNueva_field;
    [SerializeField] private Campo[] Campos;

    [SerializeField] private TMP_Text OutConsultaText;

    public GameEventStringSO Modal;

    /// <summary>
    /// The validators build this up as a list of comma-terminated problems, and the submit methods
    /// read it only after validation fails.
    /// </summary>
    private string warning;
    /// <summary>
    /// Shared request model. Each validator replaces it with a fresh instance, so values from an
    /// earlier attempt are never sent.
    /// </summary>
    private AltaModificarTipoServicioViewModel AltaCatServicio = new AltaModificarTipoServicioViewModel();

    public GameObject ModificarCategoriaServicoPanel;
    public GameObject CrearCategoriaServicioPanel;
    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps exactly one listener registered,
    /// however often the panel is shown.
    /// </summary>
    private void OnEnable()
    {
        PopulateDropdownTipoServico();
        LimpiarFormulario();
        // Suscribirse al evento del dropdown
        CategoriaDropdown.OnValueChanged.AddListener(OnCategoriaDropdownValueChanged);
    }

    private void OnDisable()
    {
        // Cancelar suscripción al evento del dropdown
        CategoriaDropdown.OnValueChanged.RemoveListener(OnCategoriaDropdownValueChanged);
    }

    public void LimpiarFormulario()
    {
        foreach(Campo c in Campos)
        {
            c.LimpiarInput();
        }
    }

    private void PopulateDropdownTipoServico()
    {
        List<DropdownOption> options = new List<DropdownOption>();

        // A null or empty category list shows a notice and still calls SetOptions with an empty
        // list, so options from an earlier load are replaced.
        List<TipoServicio> tipoServicios = DataManager.Instance.tiposServicios;
        // Verificar si hay tipos de servicios disponibles
        if (tipoServicios == null || tipoServicios.Count <= 0)
        {
            OutConsultaText.text = "No hay Categorias disponibles";
        }
        else
        {
            OutConsultaText.text = "";
        }

        //Poblar las opciones del dropdown con los datos obatenidos
        foreach (TipoServicio tipoServicio in tipoServicios ?? new List<TipoServicio>())
        {
            DropdownOption option = new DropdownOption(
                    tipoServicio.TipoServicioNombre,
                    tipoServicio.Id
                    );
            options.Add(option);
        }

        // Asignar las opciones al dropdown
        CategoriaDropdown.SetOptions(options);
    }

    /// <summary>
    /// A null id, or an id with no matching category, empties the rename field instead of leaving
    /// the previous name in it.
    /// </summary>
    private void OnCategoriaDropdownValueChanged(int? selectedId)
    {
        // Cuando cambie la seleccion en el dropdown, actualizar el campo del nombre
        // Buscar el TipoServicio en base a su ID
        if(selectedId != null)
        { 
            TipoServicio selectedTipoServicio = DataManager.Instance.tiposServicios.Find(m => m.Id == selectedId);

            if (selectedTipoServicio != null)
            {
                NombreModificaCategoria_field.SetInput(selectedTipoServicio.TipoServicioNombre);
                // Actualizar el campo NombreModifica con el nombre del TipoServicio
            }
            else
            {
                NombreModificaCategoria_field.SetInput("");
                // Limpiar el campo si no se encuentra el TipoServicio
            }
        }
        else 
        {
            NombreModificaCategoria_field.SetInput("");
        }
    }

    /// <summary>
    /// Closes any open dropdown list and clears the new-name field before swapping panels, so only
    /// one of the two forms is active at a time.
    /// </summary>
    public void FormularioAltaCategoriaServicio()
    {
        CategoriaDropdown.CerrarDropdown();
        NombreCategoriaNueva_field.LimpiarInput();
        ModificarCategoriaServicoPanel.SetActive(false);
        CrearCategoriaServicioPanel.SetActive(true);
    }

    /// <summary>
    /// Same as the create toggle but for the rename form, clearing the rename field so a name from
    /// the last selection does not linger.
    /// </summary>
    public void FormularioModificarCategoriaServicio()
    {
        CategoriaDropdown.CerrarDropdown();
        NombreModificaCategoria_field.LimpiarInput();
        CrearCategoriaServicioPanel.SetActive(false);
        ModificarCategoriaServicoPanel.SetActive(true);
    }

    public void AgregarCatServicio()
    {
        if (ValidarAltaCategoriaServicio())
        {
            ApiController.Instance.AltaTipoServicio(AltaCatServicio);
        }
        else
        {
            // Swaps the trailing comma for a period. The validator fails only after appending a
            // comma-terminated entry, so the last character here is always that comma.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            // Mostrar info en el dialogo de aviso RD
            Modal.Raise(warning);
        }
    }

    private bool ValidarAltaCategoriaServicio()
    {
        // Id stays null for a new category. Only an exactly empty name is rejected; any other text
        // from GetInput becomes the name.
        bool valorRetorno = true;

        AltaCatServicio = new AltaModificarTipoServicioViewModel();
        warning = "Revisar los siguientes valores : ";

        string nombreCategoria = NombreCategoriaNueva_field.GetInput();
       
        AltaCatServicio.Id = null;
        if (nombreCategoria != "")
        {
            AltaCatServicio.TipoServicioNombre = nombreCategoria;
        }
        else
        {
            warning += " Nombre Categoria,";
            valorRetorno = false;
        }

        return valorRetorno;
    }

    private bool ValidarModificarCategoria()
    {
        bool valorRetorno = true;

        AltaCatServicio = new AltaModificarTipoServicioViewModel();
        warning = "Revisar los siguientes valores : ";

        string nombreCategoria = NombreModificaCategoria_field.GetInput();
        AltaCatServicio.Id = null;
        // Both null and -1 count as no selection. Both checks always run, so every problem is
        // reported at once. Example: with nothing selected and an empty name, warning ends
        // "...modificar, Nombre Categoria," and the submit turns the final comma into a period.
        if (CategoriaDropdown.SelectedId == null || CategoriaDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar la Categoria a modificar,";
            valorRetorno = false;
        }
        else
        {
            AltaCatServicio.Id = (int)CategoriaDropdown.SelectedId;
        }

        if (nombreCategoria != "")
        {
            AltaCatServicio.TipoServicioNombre = nombreCategoria;
        }
        else
        {
            warning += " Nombre Categoria,";
            valorRetorno = false;
        }

        return valorRetorno;
    }

    /// <summary>
    /// Sends the validated model, now carrying the selected Id, through the same ApiController call
    /// used for creation. On failure the warning is finished and shown as in AgregarCatServicio.
    /// </summary>
    public void ModificarCatServicio()
    {
        if (ValidarModificarCategoria())
        {
            ApiController.Instance.AltaTipoServicio(AltaCatServicio);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            // Mostrar info en el dialogo de aviso RD
            Modal.Raise(warning);
        }
    }
}
