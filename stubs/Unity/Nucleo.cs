// Stand-in del motor Unity (UnityEngine): no es Unity. Solo lo que usan src/ y el arranque (examples/Escena),
// con la semántica de Unity de la que depende el código: ciclo de vida, Destroy al final del cuadro, corrutinas.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        internal bool destruido;

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Motor.Clonar(original, parent);

        public static void Destroy(Object obj) => Motor.Destruir(obj);

        // Como en Unity: un objeto destruido se compara igual a null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNulo = a is null || a.destruido, bNulo = b is null || b.destruido;
            if (aNulo || bNulo) return aNulo && bNulo;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> componentes = new List<Component>();
        internal bool esPrefab;
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string nombre = "GameObject")
        {
            name = nombre;
            transform = new Transform { gameObject = this };
            componentes.Add(transform);
        }

        internal bool EnEscena => !transform.Raiz().gameObject.esPrefab && !destruido;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool valor)
        {
            if (valor == activeSelf) return;
            bool antes = activeInHierarchy;
            activeSelf = valor;
            if (EnEscena && antes != activeInHierarchy) Motor.ActualizarArbol(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type tipo)
        {
            var c = (Component)Activator.CreateInstance(tipo);
            c.gameObject = this;
            componentes.Add(c);
            if (EnEscena) Motor.Registrar(c);
            return c;
        }

        public T GetComponent<T>() => componentes.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> hijos = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => hijos.Count;
        public Transform GetChild(int i) => hijos[i];

        /// <summary>
        /// Only the parent and child lists are relinked; this stub's Transform has no position,
        /// rotation or scale, so Unity's world-position handling has no counterpart here.
        /// </summary>
        public void SetParent(Transform nuevo)
        {
            parent?.hijos.Remove(this);
            parent = nuevo;
            nuevo?.hijos.Add(this);
        }

        internal Transform Raiz() => parent == null ? this : parent.Raiz();
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && gameObject != null) Motor.Actualizar(mb);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool despierto, iniciado, habilitado;

        public Coroutine StartCoroutine(IEnumerator rutina) => Motor.IniciarCorrutina(this, rutina);
    }

    public class ScriptableObject : Object { }

    public sealed class Coroutine
    {
        internal MonoBehaviour dueno;
        internal IEnumerator rutina;
        internal object espera;
        internal int cuadroInicio;
        internal bool terminada;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float segundos;
        internal DateTime hasta;
        public WaitForSeconds(float seconds) { segundos = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone => true;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
        public static Color white => new Color(1f, 1f, 1f);
        public override string ToString() => $"RGBA({r:0.##}, {g:0.##}, {b:0.##}, {a:0.##})";
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Clamp(int valor, int min, int max) => Math.Max(min, Math.Min(max, valor));
    }

    public enum KeyCode { Tab, Return, KeypadEnter }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> presionadas = new HashSet<KeyCode>();
        /// <summary>
        /// True only for keys added through Motor.PresionarTecla during the current frame, not for
        /// real keyboard input as in Unity.
        /// </summary>
        public static bool GetKeyDown(KeyCode tecla) => presionadas.Contains(tecla);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        private static string ruta;
        // En Unity es solo lectura; el anfitrión puede fijarla.
        public static string persistentDataPath
        {
            get
            {
                ruta ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Priralin", "TPV_Priralin");
                Directory.CreateDirectory(ruta);
                return ruta;
            }
            set => ruta = value;
        }

        /// <summary>
        /// Only writes the URL to the console, unlike Unity, which opens it with the system's
        /// default handler.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("[OpenURL] " + url);

        internal static void Notificar(string mensaje, string traza, LogType tipo)
        {
            logMessageReceived?.Invoke(mensaje, traza, tipo);
            logMessageReceivedThreaded?.Invoke(mensaje, traza, tipo);
        }
    }

    public static class Debug
    {
        // El anfitrión decide dónde se ve el registro (por defecto, la consola).
        public static Action<LogType, string> Salida = (tipo, m) => Console.WriteLine($"[{tipo}] {m}");

        private static void Registrar(LogType tipo, string mensaje, string traza)
        {
            Salida?.Invoke(tipo, mensaje);
            Application.Notificar(mensaje, traza, tipo);
        }

        public static void Log(object mensaje) => Registrar(LogType.Log, mensaje?.ToString(), Environment.StackTrace);
        public static void LogWarning(object mensaje) => Registrar(LogType.Warning, mensaje?.ToString(), Environment.StackTrace);
        public static void LogError(object mensaje) => Registrar(LogType.Error, mensaje?.ToString(), Environment.StackTrace);
        public static void LogException(Exception e) => Registrar(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } }
}
