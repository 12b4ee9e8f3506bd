// Stand-in de UnityEngine.UI y TextMeshPro (no son Unity): los widgets con solo lo que usa el programa.
// Como en Unity, asignar text/value dispara onValueChanged cuando el valor cambia.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Toggle : MonoBehaviour { }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public void ForceMeshUpdate() { }
    }

    public class TMP_InputField : MonoBehaviour
    {
        private static TMP_InputField enFoco;
        private string _text = "";
        private int _posicion;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public bool readOnly;

        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (value == _text) return;
                _text = value;
                onValueChanged.Invoke(value);
            }
        }

        public int stringPosition
        {
            get => Mathf.Clamp(_posicion, 0, _text.Length);
            set => _posicion = Mathf.Clamp(value, 0, _text.Length);
        }

        public bool isFocused => enFoco == this;

        public void Select() => enFoco = this;
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        private int _value;
        public List<string> options = new List<string>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public int value
        {
            get => _value;
            set
            {
                value = Mathf.Clamp(value, 0, System.Math.Max(0, options.Count - 1));
                if (value == _value) return;
                _value = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Keeps the current value, unlike Unity's TMP_Dropdown, which resets it to 0 here; as a
        /// result, a later value = 0 fires onValueChanged in this stub but not in Unity.
        /// </summary>
        public void ClearOptions() => options.Clear();
        public void AddOptions(List<string> nuevas) => options.AddRange(nuevas);
    }
}
