// Stand-in for TOD_Sky and its TOD_Components (Time of Day sky asset): only the billboard
// transform that TOD_Animation turns. When none is set, Awake makes it as the sky's child
// "Billboards", where the asset's prefab holds it.
using UnityEngine;

public class TOD_Sky : MonoBehaviour
{
    public TOD_Components Components = new TOD_Components();

    private void Awake()
    {
        if (Components.BillboardTransform == null)
        {
            Components.BillboardTransform = new GameObject("Billboards").transform;
            Components.BillboardTransform.SetParent(transform, false);
        }
    }
}

[System.Serializable]
public class TOD_Components
{
    public Transform BillboardTransform;
}
