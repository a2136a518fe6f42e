/*
 * Keeps the marks that slipping wheels leave as linked sections in a ring of fixed size, the oldest
 * overwritten. Each linked section gets edge points half a mark's width to each side, across its
 * direction from the section before. After marks were added in a frame, LateUpdate rebuilds the
 * mesh: one quad between each linked pair, its alpha taken from the intensity.
 */
using UnityEngine;

[System.Serializable]
public class Skidmarks : MonoBehaviour
{
	public int maxMarks = 1024;
	public float markWidth = 0.275f;
	// Sections float this far above the ground along its normal.
	public float groundOffset = 0.02f;

	private markSection[] skidmarks;
	private int numMarks;
	private bool updated;
	private Mesh mesh;

	public virtual void Awake()
	{
		skidmarks = new markSection[maxMarks];
		for (int i = 0; i < maxMarks; i++)
			skidmarks[i] = new markSection();
		MeshFilter filter = (MeshFilter)GetComponent(typeof(MeshFilter));
		if (filter.mesh == null)
			filter.mesh = new Mesh();
		mesh = filter.mesh;
	}

	// Returns the new section's index; -1 as lastIndex starts a new strip.
	public virtual int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex)
	{
		int index = numMarks % maxMarks;
		markSection curr = skidmarks[index];
		curr.pos = pos + normal * groundOffset;
		curr.normal = normal;
		curr.intensity = Mathf.Clamp01(intensity);
		curr.lastIndex = lastIndex;

		if (lastIndex != -1)
		{
			markSection last = skidmarks[lastIndex];
			Vector3 dir = curr.pos - last.pos;
			Vector3 xDir = Vector3.Cross(dir, normal).normalized;
			curr.posl = curr.pos + xDir * markWidth * 0.5f;
			curr.posr = curr.pos - xDir * markWidth * 0.5f;
			if (last.lastIndex == -1)
			{
				last.posl = last.pos + xDir * markWidth * 0.5f;
				last.posr = last.pos - xDir * markWidth * 0.5f;
			}
		}

		numMarks++;
		updated = true;
		return index;
	}

	public virtual void LateUpdate()
	{
		if (!updated)
			return;
		updated = false;

		int count = Mathf.Min(numMarks, maxMarks);
		int quads = 0;
		for (int i = 0; i < count; i++)
			if (skidmarks[i].lastIndex != -1)
				quads++;

		Vector3[] vertices = new Vector3[quads * 4];
		Vector3[] normals = new Vector3[quads * 4];
		Color[] colors = new Color[quads * 4];
		Vector2[] uvs = new Vector2[quads * 4];
		int[] triangles = new int[quads * 6];
		int q = 0;
		for (int i = 0; i < count; i++)
		{
			markSection curr = skidmarks[i];
			if (curr.lastIndex == -1)
				continue;
			markSection last = skidmarks[curr.lastIndex];
			int v = q * 4;
			vertices[v] = last.posl;
			vertices[v + 1] = last.posr;
			vertices[v + 2] = curr.posl;
			vertices[v + 3] = curr.posr;
			normals[v] = last.normal;
			normals[v + 1] = last.normal;
			normals[v + 2] = curr.normal;
			normals[v + 3] = curr.normal;
			colors[v] = colors[v + 1] = new Color(0, 0, 0, last.intensity);
			colors[v + 2] = colors[v + 3] = new Color(0, 0, 0, curr.intensity);
			uvs[v] = new Vector2(0, 0);
			uvs[v + 1] = new Vector2(1, 0);
			uvs[v + 2] = new Vector2(0, 1);
			uvs[v + 3] = new Vector2(1, 1);
			int t = q * 6;
			triangles[t] = v;
			triangles[t + 1] = v + 2;
			triangles[t + 2] = v + 1;
			triangles[t + 3] = v + 2;
			triangles[t + 4] = v + 3;
			triangles[t + 5] = v + 1;
			q++;
		}
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.colors = colors;
		mesh.uv = uvs;
		mesh.triangles = triangles;
	}
}
