using System;
using UnityEngine;

// Lo que hace el modal de confirmación al aceptar o cancelar; lo fija quien abre el modal.
public class GameEventConfirmacionSO : ScriptableObject
{
    public Action OnConfirm;
    public Action OnCancel;
}
