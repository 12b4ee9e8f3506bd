// Stand-in del motor Unity: el bucle de cuadros, las corrutinas, Instantiate/Destroy y el relleno de la escena
// (la parte del inspector) para el anfitrión que arma la escena (examples/Escena) y para las pruebas. No es Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Motor
    {
        private static readonly List<MonoBehaviour> vivos = new List<MonoBehaviour>();
        private static readonly List<Coroutine> corrutinas = new List<Coroutine>();
        private static readonly List<Object> porDestruir = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> metodos = new Dictionary<(Type, string), MethodInfo>();
        private static int cuadro;

        // Lo que la escena conecta en cada copia de un prefab (los eventos persistentes del inspector).
        public static event Action<Component> AlInstanciar;

        /// <summary>Vacía la escena (las pruebas arman una nueva cada vez).</summary>
        public static void Reiniciar()
        {
            foreach (var mb in vivos.ToList()) Destruir(mb.gameObject);
            TerminarDestrucciones();
            vivos.Clear();
            corrutinas.Clear();
            AlInstanciar = null;
            Input.presionadas.Clear();
        }

        internal static void Registrar(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                vivos.Add(mb);
                Actualizar(mb);
            }
        }

        internal static void Actualizar(MonoBehaviour mb)
        {
            var go = mb.gameObject;
            bool activo = go.EnEscena && go.activeInHierarchy;
            if (activo && !mb.despierto)
            {
                mb.despierto = true;
                Llamar(mb, "Awake");
            }
            bool debe = activo && mb.enabled;
            if (debe == mb.habilitado) return;
            mb.habilitado = debe;
            Llamar(mb, debe ? "OnEnable" : "OnDisable");
        }

        internal static void Llamar(MonoBehaviour mb, string nombre)
        {
            var clave = (mb.GetType(), nombre);
            if (!metodos.TryGetValue(clave, out var m))
            {
                for (var t = mb.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(nombre, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                metodos[clave] = m;
            }
            if (m == null) return;
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static Coroutine IniciarCorrutina(MonoBehaviour dueno, IEnumerator rutina)
        {
            var c = new Coroutine { dueno = dueno, rutina = rutina, cuadroInicio = cuadro };
            corrutinas.Add(c);
            Avanzar(c);
            return c;
        }

        private static void Avanzar(Coroutine c)
        {
            try
            {
                if (!c.rutina.MoveNext()) { c.terminada = true; return; }
                c.espera = c.rutina.Current;
                // The WaitForSeconds deadline is set on the wall clock when the coroutine yields,
                // unlike Unity, which counts scaled game time, so time scale has no effect on it
                // here.
                if (c.espera is WaitForSeconds w) w.hasta = DateTime.UtcNow.AddSeconds(w.segundos);
            }
            catch (Exception e)
            {
                c.terminada = true;
                Debug.LogException(e);
            }
        }

        private static bool Lista(object espera) => espera switch
        {
            WaitForSeconds w => DateTime.UtcNow >= w.hasta,
            AsyncOperation op => op.isDone,
            _ => true
        };

        /// <summary>Un cuadro: Start, Update, corrutinas y destrucciones pendientes.</summary>
        public static void Cuadro()
        {
            cuadro++;
            foreach (var mb in vivos.ToList().Where(Activo))
            {
                if (mb.iniciado) continue;
                mb.iniciado = true;
                Llamar(mb, "Start");
            }
            foreach (var mb in vivos.ToList().Where(Activo)) Llamar(mb, "Update");
            foreach (var c in corrutinas.ToList())
            {
                if (c.terminada || c.cuadroInicio >= cuadro) continue;
                if (c.dueno == null || !c.dueno.gameObject.activeInHierarchy) { c.terminada = true; continue; }
                if (Lista(c.espera)) Avanzar(c);
            }
            corrutinas.RemoveAll(c => c.terminada);
            TerminarDestrucciones();
            Input.presionadas.Clear();
        }

        /// <summary>Un cuadro con una tecla presionada.</summary>
        public static void PresionarTecla(KeyCode tecla)
        {
            Input.presionadas.Add(tecla);
            Cuadro();
        }

        /// <summary>Corre cuadros hasta que ninguna corrutina espera (por ejemplo, hasta que la API contestó).</summary>
        public static void CorrerHastaInactivo(int maxMilisegundos = 30000)
        {
            var reloj = Stopwatch.StartNew();
            do
            {
                Cuadro();
                if (corrutinas.Count == 0 && porDestruir.Count == 0) return;
                if (!corrutinas.Any(c => Lista(c.espera))) Thread.Sleep(2);
            } while (reloj.ElapsedMilliseconds < maxMilisegundos);
        }

        private static bool Activo(MonoBehaviour mb) => !mb.destruido && mb.gameObject.EnEscena && mb.gameObject.activeInHierarchy && mb.enabled;

        internal static void Destruir(Object obj)
        {
            if (obj != null && !porDestruir.Contains(obj)) porDestruir.Add(obj);
        }

        private static void TerminarDestrucciones()
        {
            var lista = porDestruir.ToList();
            porDestruir.Clear();
            foreach (var obj in lista)
            {
                var go = obj as GameObject ?? (obj as Component)?.gameObject;
                if (go == null) continue;   // ya destruido
                if (obj is GameObject) { DestruirArbol(go); go.transform.SetParent(null); }
                else if (obj is MonoBehaviour mb) DestruirComponente(mb);
            }
        }

        private static void DestruirArbol(GameObject go)
        {
            foreach (var mb in go.componentes.OfType<MonoBehaviour>().ToList()) DestruirComponente(mb);
            foreach (var hijo in go.transform.hijos.ToList()) DestruirArbol(hijo.gameObject);
            go.transform.destruido = true;
            go.destruido = true;
        }

        private static void DestruirComponente(MonoBehaviour mb)
        {
            if (mb.habilitado) { mb.habilitado = false; Llamar(mb, "OnDisable"); }
            if (mb.despierto) Llamar(mb, "OnDestroy");
            mb.destruido = true;
            vivos.Remove(mb);
        }

        // ---------------- Instantiate ----------------

        internal static T Clonar<T>(T original, Transform parent) where T : Object
        {
            var raiz = original as GameObject ?? (original as Component).gameObject;
            var mapa = new Dictionary<object, object>();
            var copia = ClonarArbol(raiz, mapa);
            foreach (var par in mapa.ToList())
                if (par.Key is Component c && !(c is Transform)) CopiarCampos(c, (Component)par.Value, mapa);
            copia.transform.SetParent(parent);
            var resultado = (T)mapa[original];
            if (resultado is Component comp) AlInstanciar?.Invoke(comp);
            RegistrarArbol(copia);
            return resultado;
        }

        private static GameObject ClonarArbol(GameObject go, Dictionary<object, object> mapa)
        {
            var nuevo = new GameObject(go.name) { esPrefab = true };
            if (!go.activeSelf) nuevo.SetActive(false);
            mapa[go] = nuevo;
            mapa[go.transform] = nuevo.transform;
            foreach (var c in go.componentes.Where(c => !(c is Transform)))
            {
                var copia = (Component)Activator.CreateInstance(c.GetType());
                copia.gameObject = nuevo;
                if (c is Behaviour b && !b.enabled) ((Behaviour)copia).enabled = false;
                nuevo.componentes.Add(copia);
                mapa[c] = copia;
            }
            foreach (var hijo in go.transform.hijos) ClonarArbol(hijo.gameObject, mapa).transform.SetParent(nuevo.transform);
            nuevo.esPrefab = false;
            return nuevo;
        }

        /// <summary>
        /// Every instance field declared below MonoBehaviour is copied, private and non-serialized
        /// ones included, unlike Unity's Instantiate, which copies only serialized fields (public
        /// or [SerializeField]); state that Unity would reset therefore carries over into the copy.
        /// </summary>
        private static void CopiarCampos(Component origen, Component destino, Dictionary<object, object> mapa)
        {
            for (var t = origen.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(origen);
                    f.SetValue(destino, CopiarValor(v, mapa));
                }
            }
        }

        private static object CopiarValor(object v, Dictionary<object, object> mapa)
        {
            switch (v)
            {
                case null: return null;
                // Each UnityEvent is copied as a new empty instance, unlike Unity, which copies
                // its persistent listeners; AlInstanciar is where the host reconnects them.
                case UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopiarValor(a.GetValue(i), mapa), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var lista = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) lista.Add(CopiarValor(x, mapa));
                    return lista;
                default:
                    return mapa.TryGetValue(v, out var m) ? m : v;
            }
        }

        private static void RegistrarArbol(GameObject go)
        {
            foreach (var mb in go.componentes.OfType<MonoBehaviour>()) vivos.Add(mb);
            foreach (var hijo in go.transform.hijos) RegistrarArbol(hijo.gameObject);
            ActualizarArbol(go);
        }

        // Awake/OnEnable/OnDisable de un árbol cuyo estado activo cambió.
        internal static void ActualizarArbol(GameObject go)
        {
            foreach (var mb in go.componentes.OfType<MonoBehaviour>().ToList()) Actualizar(mb);
            foreach (var hijo in go.transform.hijos.ToList()) ActualizarArbol(hijo.gameObject);
        }

        // ---------------- Relleno de la escena (el inspector) ----------------

        /// <summary>Crea un prefab (fuera de la escena) de un tipo de fila, relleno como un componente de la escena.</summary>
        public static Component CrearPrefab(Type tipo, IDictionary<Type, Component> pantallas, Func<string, Type, ScriptableObject> eventos)
        {
            var go = new GameObject(tipo.Name) { esPrefab = true };
            var c = go.AddComponent(tipo);
            Rellenar(c, pantallas, eventos);
            return c;
        }

        /// <summary>
        /// Llena cada campo vacío del inspector (público o [SerializeField]): widgets con un hijo nuevo de su tipo,
        /// filas (Fila…) con un prefab, eventos (ScriptableObject) desde la tabla por nombre de campo,
        /// pantallas con la de la escena, y arreglos T[] con los campos propios de tipo T.
        /// </summary>
        public static void Rellenar(Component c, IDictionary<Type, Component> pantallas, Func<string, Type, ScriptableObject> eventos)
        {
            var campos = CamposDelInspector(c.GetType()).ToList();
            foreach (var f in campos.Where(f => !f.FieldType.IsArray))
            {
                var tipo = f.FieldType;
                var v = f.GetValue(c);
                if (v is Object o ? o != null : v != null) continue;
                if (typeof(UnityEventBase).IsAssignableFrom(tipo)) f.SetValue(c, Activator.CreateInstance(tipo));
                else if (typeof(ScriptableObject).IsAssignableFrom(tipo)) f.SetValue(c, eventos(f.Name, tipo));
                else if (tipo == typeof(GameObject)) f.SetValue(c, Hijo(c, f.Name));
                else if (tipo == typeof(Transform))
                {
                    var contenedor = Hijo(c, f.Name).transform;
                    new GameObject("Encabezado").transform.SetParent(contenedor);
                    f.SetValue(c, contenedor);
                }
                else if (typeof(Component).IsAssignableFrom(tipo))
                {
                    if (pantallas.TryGetValue(tipo, out var pantalla)) f.SetValue(c, pantalla);
                    else if (tipo.Name.StartsWith("Fila")) f.SetValue(c, CrearPrefab(tipo, pantallas, eventos));
                    else
                    {
                        var widget = Hijo(c, f.Name).AddComponent(tipo);
                        Rellenar(widget, pantallas, eventos);
                        f.SetValue(c, widget);
                    }
                }
            }
            foreach (var f in campos.Where(f => f.FieldType.IsArray && typeof(Component).IsAssignableFrom(f.FieldType.GetElementType())))
            {
                if (f.GetValue(c) is Array a && a.Length > 0) continue;
                var elemento = f.FieldType.GetElementType();
                var propios = campos.Where(x => x.FieldType == elemento).Select(x => x.GetValue(c)).ToArray();
                var arr = Array.CreateInstance(elemento, propios.Length);
                for (int i = 0; i < propios.Length; i++) arr.SetValue(propios[i], i);
                f.SetValue(c, arr);
            }
        }

        private static GameObject Hijo(Component c, string nombre)
        {
            var go = new GameObject(nombre);
            go.transform.SetParent(c.transform);
            return go;
        }

        /// <summary>Los campos que el inspector muestra: públicos o con [SerializeField], de los tipos propios del programa.</summary>
        public static IEnumerable<FieldInfo> CamposDelInspector(Type tipo)
        {
            var cadena = new List<Type>();
            for (var t = tipo; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) cadena.Insert(0, t);
            return cadena.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);
        }
    }
}
