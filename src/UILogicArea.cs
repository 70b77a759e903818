/*
 * Holds a page's logic area value, set in the inspector.
 */
using UnityEngine;

public class UILogicArea : MonoBehaviour
{
    public LogicAreaManager.LogicArea pageLogicArea;
}
