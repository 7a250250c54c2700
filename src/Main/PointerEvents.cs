using UnityEngine;
using UnityEngine.Events;

// What the scene's EventTrigger does on a UI element: calls its listeners when the pointer enters or leaves it.
public class PointerEvents : MonoBehaviour
{
    public UnityEvent onPointerEnter;
    public UnityEvent onPointerExit;
}
