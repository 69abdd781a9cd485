/*
 * An empty class that serves as the argument type of UIItem.Execute(UIEvent).
 */
using UnityEngine;

public class UIEvent {
}
