// Una opción de DropdownControllerWithSearch: el texto que se ve y el id que representa.
public class DropdownOption
{
    public string Nombre;
    /// <summary>
    /// Null is allowed, so an option need not carry an id.
    /// </summary>
    public int? Id;

    public DropdownOption(string nombre, int? id)
    {
        Nombre = nombre;
        Id = id;
    }
}
