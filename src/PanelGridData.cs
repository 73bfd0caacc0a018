/*
 * Serializable record of one room panel: its direction, top flag, objects, grid counts and cell
 * items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PanelGridData
{
    public ObjectDirection Dir;
    public bool IsTop;
    public GameObject Panel;
    public MeshRenderer Renderer;
    public int widthCount;
    public int hightCount;
    public List<GroundGridItem> GridItems = new List<GroundGridItem>();
}
