// La consola en lugar de la pantalla: abrir/cerrar una pantalla, escribir en un campo, pulsar un botón,
// llamar a un método público (como el On Click de un botón), presionar una tecla y ver lo que muestra.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A text command interpreter over an Escena. Each line is split into words and routed to a
/// handler. Handlers reach widgets through the component's inspector fields, found by reflection.
/// Motor.CorrerHastaInactivo then runs before the next prompt.
/// </summary>
public sealed class Consola
{
    private readonly Escena escena;
    private readonly TextWriter salida;

    public Consola(Escena escena, TextWriter salida)
    {
        this.escena = escena;
        this.salida = salida;
    }

    /// <summary>
    /// Printed verbatim by 'ayuda'; the help column is aligned with spaces, so new entries must
    /// keep the same indentation to stay readable.
    /// </summary>
    public const string Ayuda = @"Comandos (PANTALLA es el nombre de su componente; PANTALLA:N es la fila N de su lista):
  pantallas                         lista las pantallas y si están abiertas
  abrir PANTALLA | cerrar PANTALLA  muestra u oculta el panel (OnEnable / OnDisable)
  ver PANTALLA[:N]                  lo que muestra: textos, campos, dropdowns, botones y filas
  escribir PANTALLA[:N] CAMPO TEXTO escribe el resto de la línea, tal cual, en un campo
                                    (en un dropdown elige la opción con ese texto o ese número)
  pulsar PANTALLA[:N] BOTON         pulsa un botón (si está activo)
  llamar PANTALLA[:N] METODO [ARGS] llama a un método público, como el On Click de un botón; un argumento
                                    modelo se escribe Campo=valor,Campo=valor y una fecha dd-MM-yyyy
  tecla TECLA                       presiona una tecla un cuadro (Return, KeypadEnter, Tab)
  salir";

    /// <summary>Ejecuta un comando; devuelve false para salir.</summary>
    public bool Ejecutar(string linea)
    {
        // Partir treats a blank or whitespace-only line as zero parts, and such a line is ignored
        // while the loop keeps going.
        var partes = Partir(linea);
        if (partes.Count == 0) return true;
        // Only the command word is lower-cased; screen, field and method names keep their case and
        // are matched case-insensitively further down.
        string comando = partes[0].ToLowerInvariant();
        // Any failure is printed as one error line and the loop continues. This covers a missing
        // argument (partes[1] out of range), an unknown screen, or a parse error in a number, enum
        // or date.
        try
        {
            switch (comando)
            {
                case "salir": return false;
                case "ayuda": salida.WriteLine(Ayuda); break;
                case "pantallas":
                    foreach (var c in escena.Componentes.Values)
                        salida.WriteLine($"  {c.GetType().Name,-26} {(c.gameObject.activeInHierarchy ? "abierta" : "cerrada")}");
                    break;
                case "abrir": Pantalla(partes[1]).gameObject.SetActive(true); break;
                case "cerrar": Pantalla(partes[1]).gameObject.SetActive(false); break;
                case "ver": Ver(Objetivo(partes[1])); break;
                // The text comes from the raw line, not from partes, so spaces and quotes survive.
                // The regex skips three words and one single space, so 'escribir P C "a b"' writes
                // "a b" with its quotes, and 'escribir P C' writes an empty string.
                case "escribir": Escribir(Objetivo(partes[1]), partes[2], Regex.Match(linea, @"^\s*\S+\s+\S+\s+\S+\s?(.*)$").Groups[1].Value); break;
                case "pulsar": Pulsar(Objetivo(partes[1]), partes[2]); break;
                case "llamar": Llamar(Objetivo(partes[1]), partes[2], partes.Skip(3).ToList()); break;
                // Enum.Parse ignores case, so 'tecla return' is KeyCode.Return.
                case "tecla": Motor.PresionarTecla(Enum.Parse<KeyCode>(partes[1], true)); break;
                default: salida.WriteLine("Comando desconocido. Escriba 'ayuda'."); break;
            }
        }
        catch (Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            salida.WriteLine($"[error] {e.GetType().Name}: {e.Message}");
        }
        // Reached after every command except 'salir', including failed ones, before the prompt
        // returns.
        Motor.CorrerHastaInactivo();
        return true;
    }

    /// <summary>
    /// A double-quoted span becomes one part without its quotes (an empty "" gives an empty part);
    /// anything else splits on whitespace. Example: 'llamar X M "a b" 3' becomes [llamar, X, M, a
    /// b, 3]. A null line is treated as empty.
    /// </summary>
    private static List<string> Partir(string linea) =>
        Regex.Matches(linea ?? "", "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();

    /// <summary>
    /// Looks through every registered component, not just panels, so DataManager or TabNavigation
    /// can also be named. The first case-insensitive class-name match wins.
    /// </summary>
    private Component Pantalla(string nombre) =>
        escena.Componentes.Values.FirstOrDefault(c => c.GetType().Name.Equals(nombre, StringComparison.OrdinalIgnoreCase))
        ?? throw new ArgumentException($"No hay pantalla '{nombre}'. Escriba 'pantallas'.");

    /// <summary>
    /// 'PANTALLA:N' selects row N counting from 1, so 'CotizacionesHandler:2' returns filas[1]. A
    /// non-numeric N throws FormatException from int.Parse, and anything after a second colon is
    /// ignored.
    /// </summary>
    private Component Objetivo(string texto)
    {
        var partes = texto.Split(':');
        var pantalla = Pantalla(partes[0]);
        if (partes.Length == 1) return pantalla;
        var filas = Filas(pantalla);
        int n = int.Parse(partes[1]);
        if (n < 1 || n > filas.Count) throw new ArgumentException($"{pantalla.GetType().Name} muestra {filas.Count} filas.");
        return filas[n - 1];
    }

    // Las filas de la lista de una pantalla: los hijos de su contenedor, sin el encabezado.
    public static List<Component> Filas(Component pantalla)
    {
        // The list container is the first inspector field holding a Transform. Child 0 is skipped
        // as the header, so a container with 4 children gives 3 rows, and a screen with no
        // Transform field gives none.
        var contenedor = Motor.CamposDelInspector(pantalla.GetType()).Select(f => f.GetValue(pantalla)).OfType<Transform>().FirstOrDefault();
        var filas = new List<Component>();
        for (int i = 1; contenedor != null && i < contenedor.childCount; i++)
            filas.Add(contenedor.GetChild(i).gameObject.GetComponent<MonoBehaviour>());
        return filas;
    }

    /// <summary>
    /// An exact-case name is preferred, so two fields differing only in case stay reachable; the
    /// case-insensitive pass is the fallback.
    /// </summary>
    private static FieldInfo CampoDe(Component c, string nombre) =>
        Motor.CamposDelInspector(c.GetType()).FirstOrDefault(f => f.Name == nombre)
        ?? Motor.CamposDelInspector(c.GetType()).FirstOrDefault(f => f.Name.Equals(nombre, StringComparison.OrdinalIgnoreCase))
        ?? throw new ArgumentException($"{c.GetType().Name} no tiene el campo '{nombre}'.");

    // El widget editable dentro de un componente propio (Campo, DatePicker, DropdownControllerWithSearch).
    private static object Editable(object valor) => valor switch
    {
        TMP_InputField or TMP_Dropdown => valor,
        Component propio => Motor.CamposDelInspector(propio.GetType()).Select(f => f.GetValue(propio)).FirstOrDefault(v => v is TMP_InputField or TMP_Dropdown),
        _ => null
    };

    /// <summary>
    /// The field value goes through Editable, so a wrapper component is written through its inner
    /// input field or dropdown.
    /// </summary>
    private void Escribir(Component objetivo, string campo, string texto)
    {
        switch (Editable(CampoDe(objetivo, campo).GetValue(objetivo)))
        {
            case TMP_InputField input:
                // The field is selected first, as a click would do, before its text is replaced.
                input.Select();
                input.text = texto;
                break;
            case TMP_Dropdown dropdown:
                // The dropdown takes the option equal to the text, ignoring case, or else the text
                // as an index. With the payment options set in Escena, 'cheque' gives 5 and '2'
                // gives 2.
                int i = dropdown.options.FindIndex(o => o.Equals(texto, StringComparison.OrdinalIgnoreCase));
                dropdown.value = i >= 0 ? i : int.Parse(texto);
                break;
            default: throw new ArgumentException($"'{campo}' no es un campo editable.");
        }
    }

    private void Pulsar(Component objetivo, string campo)
    {
        // Only Button fields can be pressed. An inactive or hidden button prints a note instead of
        // firing, as the screen would.
        if (CampoDe(objetivo, campo).GetValue(objetivo) is not Button boton) throw new ArgumentException($"'{campo}' no es un botón.");
        if (!boton.interactable || !boton.gameObject.activeInHierarchy) salida.WriteLine("(el botón está inactivo)");
        else boton.onClick.Invoke();
    }

    private void Llamar(Component objetivo, string nombre, List<string> args)
    {
        // Takes the first public instance method, inherited ones included, whose name matches
        // ignoring case and whose parameter count equals the number of arguments given.
        var metodo = objetivo.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(m => m.Name.Equals(nombre, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count)
            ?? throw new ArgumentException($"{objetivo.GetType().Name} no tiene el método público '{nombre}' con {args.Count} argumentos.");
        // Each word is converted to its parameter's type by Convertir.
        var valores = metodo.GetParameters().Select((p, i) => Convertir(args[i], p.ParameterType)).ToArray();
        var resultado = metodo.Invoke(objetivo, valores);
        // An IEnumerator result is started as a coroutine on the target, which must then be a
        // MonoBehaviour. Other non-void results are printed after '= ', and void methods print
        // nothing.
        if (resultado is IEnumerator rutina) ((MonoBehaviour)objetivo).StartCoroutine(rutina);
        else if (metodo.ReturnType != typeof(void)) salida.WriteLine($"= {resultado}");
    }

    /// <summary>
    /// A Nullable target converts as its underlying type, so an int? parameter takes '5' and no
    /// word yields null. Dates use dd-MM-yyyy, List&lt;int&gt; takes '1,2,3', and enums parse
    /// ignoring case.
    /// </summary>
    private static object Convertir(string texto, Type tipo)
    {
        var t = Nullable.GetUnderlyingType(tipo) ?? tipo;
        if (t == typeof(string)) return texto;
        if (t == typeof(DateTime)) return DateTime.ParseExact(texto, "dd-MM-yyyy", CultureInfo.InvariantCulture);
        if (t == typeof(List<int>)) return texto.Split(',').Select(int.Parse).ToList();
        if (t.IsEnum) return Enum.Parse(t, texto, true);
        if (t.IsClass)
        {
            // Un modelo como Campo=valor,Campo=valor (por ejemplo IdCredito=1,Cupo=600000).
            var modelo = Activator.CreateInstance(t);
            // Pairs are split on the first '=' only, so a value may contain '='. A pair without
            // '=' has no par[1] and throws. Values cannot contain commas, and each value is
            // converted recursively to its field's type, which covers public fields only.
            foreach (var par in texto.Split(',').Select(p => p.Split('=', 2)))
            {
                var f = t.GetField(par[0].Trim(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase)
                        ?? throw new ArgumentException($"{t.Name} no tiene el campo '{par[0]}'.");
                f.SetValue(modelo, Convertir(par[1].Trim(), f.FieldType));
            }
            return modelo;
        }
        // ChangeType uses the invariant culture, so a decimal is written '12.5'; '12,5' fails.
        return System.Convert.ChangeType(texto, t, CultureInfo.InvariantCulture);
    }

    private void Ver(Component objetivo)
    {
        // Prints a header with the open or closed state, then every inspector field that Mostrar
        // can render, then the rows numbered from 1 to match the PANTALLA:N indices.
        salida.WriteLine($"== {objetivo.GetType().Name} ({(objetivo.gameObject.activeInHierarchy ? "abierta" : "cerrada")}) ==");
        foreach (var f in Motor.CamposDelInspector(objetivo.GetType()))
        {
            string texto = Mostrar(f.GetValue(objetivo));
            if (texto != null) salida.WriteLine($"  {f.Name}: {texto}");
        }
        var filas = Filas(objetivo);
        if (filas.Count == 0) return;
        salida.WriteLine($"  filas ({filas.Count}):");
        for (int i = 0; i < filas.Count; i++)
        {
            var valores = Motor.CamposDelInspector(filas[i].GetType()).Select(f => f.GetValue(filas[i]))
                .Where(v => v is TMP_Text or TMP_InputField or TMP_Dropdown).Select(Mostrar);
            salida.WriteLine($"   {i + 1,2}. {string.Join(" | ", valores)}");
        }
    }

    /// <summary>
    /// A button counts as shown when it is active or when its parent is closed, so a closed panel
    /// still reports activo or inactivo. A dropdown lists 'index:option', the same indices that
    /// 'escribir' accepts. Other types give null and are skipped.
    /// </summary>
    private static string Mostrar(object valor) => valor switch
    {
        TMP_Text t => t.text,
        TMP_InputField i => $"[{i.text}]",
        TMP_Dropdown d => d.options.Count == 0 ? "<sin opciones>" : $"<{d.options[d.value]}> ({string.Join(", ", d.options.Select((o, i) => $"{i}:{o}"))})",
        Button b => b.gameObject.activeInHierarchy || !b.gameObject.transform.parent.gameObject.activeInHierarchy
            ? $"(botón {(b.interactable ? "activo" : "inactivo")})" : "(botón oculto)",
        GameObject go => go.activeSelf ? "(visible)" : "(oculto)",
        Campo or DatePicker or DropdownControllerWithSearch => Mostrar(Editable(valor)),
        _ => null
    };
}
