/*
 * Holds a prop's type, its side, bottom and top parts, and its placement and rotation flags.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class ScenePropComponet : MonoBehaviour
{
    public RoomPropType RoomPropType;
    public Transform Side;
    public Transform Bottom;
    public Transform Top;

    public bool canSetOnOther;

    public bool isRota =true;
}
