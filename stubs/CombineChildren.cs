// Stand-in for the engine's standard CombineChildren script: on Start it adds one child named
// "Combined mesh" for each material of its children's renderers and turns those renderers off.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CombineChildren : MonoBehaviour
{
    void Start()
    {
        var materials = new List<Material>();
        foreach (Transform child in transform)
        {
            if (child.name == "Combined mesh") continue;
            foreach (Renderer r in child.GetComponentsInChildren())
            {
                if (!r.enabled || r.sharedMaterial == null) continue;
                if (!materials.Contains(r.sharedMaterial)) materials.Add(r.sharedMaterial);
                r.enabled = false;
            }
        }
        foreach (Material m in materials)
        {
            var combined = new GameObject("Combined mesh");
            combined.transform.parent = transform;
            combined.transform.localPosition = Vector3.zero;
            ((Renderer)combined.AddComponent(typeof(MeshRenderer))).sharedMaterial = m;
            combined.AddComponent(typeof(MeshFilter));
        }
    }
}

static class CombineChildrenExtensions
{
    public static IEnumerable<Renderer> GetComponentsInChildren(this Transform t) =>
        t.GetComponents(typeof(Renderer)).Cast<Renderer>().Concat(t.Cast<Transform>().SelectMany(c => c.GetComponentsInChildren()));
}
