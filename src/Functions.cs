using UnityEngine;

/// <summary>
/// Small helpers shared by the stages.
/// </summary>
public static class Functions
{
    /// <summary>
    /// The direct children of parent, in order.
    /// </summary>
    public static Transform[] GetChildren(Transform parent)
    {
        var children = new Transform[parent.childCount];
        for (int i = 0; i < parent.childCount; i++)
        {
            children[i] = parent.GetChild(i);
        }
        return children;
    }
}
