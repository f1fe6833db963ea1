/*
 * Merges the meshes of a GameObject's active, rendered children into one mesh with one submesh per
 * material, then shows it on the object itself and hides or destroys the originals. The static
 * Combine builds the mesh and material list without changing the scene. Apply then puts them in
 * place, using the same active-and-enabled filter. Apply must run second: once it has disabled the
 * children's renderers, a later Combine would skip them. The instance Combine chains both steps
 * and is reached from Start, the delayed coroutine or the context menu.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

// Attach this script as a parent to some game objects. The script
// will then combine the meshes at startup.

[ExecuteInEditMode]
[AddComponentMenu("Mesh/Combine Children")]
public class CombineChildren : MonoBehaviour {
	public class CombineResult
	{
		public Mesh mesh;
		public Material[] materials;
	}

	public string combinedMeshName = "Combined Mesh";
	public bool destroyAfterOptimized;
	public ShadowCastingMode shadowCasting = ShadowCastingMode.On;
	public bool receiveShadow = true;
	public bool combineOnStart = true;
	public int frameToWait;
	/// <summary>
	/// Set after a combine so that Start does not combine again, for example after a context-menu
	/// combine in edit mode.
	/// </summary>
	bool combined;

	void Start()
	{
		if (combined)
			return;

		// A delayed combine on start goes through CombineLate, which waits frameToWait frames
		// before combining.
		if (combineOnStart && frameToWait == 0)
		{
			Combine();
		}
		else if (combineOnStart)
		{
			StartCoroutine(CombineLate());
		}
	}

	IEnumerator CombineLate()
	{
		for (int i = 0; i < frameToWait; i++)
			yield return 0;
		Combine();
	}

	public static void Apply(CombineResult result, GameObject go, bool destroy, ShadowCastingMode cast, bool receive){		
		//hide meshes
		MeshFilter[] filters = go.GetComponentsInChildren<MeshFilter>(true);
		foreach (var filter in filters)
		{
			if (!filter.gameObject.activeInHierarchy)
				continue;
			Renderer r = filter.GetComponent<Renderer>();
			if (r == null || !r.enabled)
				continue;
			if (filter.gameObject == go)
				continue;
			
			//If playing in editor or in game
			if (Application.isPlaying && destroy == true)
			{
				Destroy(r.gameObject);
			}
			else if (destroy)
			{
				DestroyImmediate(r.gameObject);
			}
			else
			{
				r.enabled = false;
			}
		}

		//Add filter
		MeshFilter meshFilter = go.GetComponent<MeshFilter>();
		if (meshFilter == null)
			meshFilter = go.AddComponent<MeshFilter>();

		//Add renderer
		MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
		if (meshRenderer == null)
			meshRenderer = go.AddComponent<MeshRenderer>();
		
        meshFilter.sharedMesh = result.mesh;
		meshRenderer.materials = result.materials;
		meshRenderer.enabled = true;
		meshRenderer.shadowCastingMode = cast;
		meshRenderer.receiveShadows = receive;
	}

	public static CombineResult Combine(GameObject go)
	{
		//Cache the matrix
		Matrix4x4 myTransform = go.transform.worldToLocalMatrix;

		//Array of MeshFilters
		MeshFilter[] filters = go.GetComponentsInChildren<MeshFilter>(true);

		Dictionary<Material, List<CombineInstance>> combiners = new Dictionary<Material, List<CombineInstance>>();

		//Loop through each mesh filter
		foreach (var filter in filters)
		{
			if (!filter.gameObject.activeInHierarchy)
				continue;
			Renderer r = filter.GetComponent<Renderer>();
			if (r == null || !r.enabled)
				continue;
			
			CombineInstance ci = new CombineInstance ();
		    ci.mesh = filter.sharedMesh;
			// Maps the child's mesh into the parent's local space, so the combined mesh lines up
			// when it is shown on the parent.
			ci.transform = myTransform * filter.transform.localToWorldMatrix;				

			if (ci.mesh == null)
				continue;
			
			//Loop through submeshes
			for (int s = 0; s < ci.mesh.subMeshCount && s < r.sharedMaterials.Length; s++)
			{
				// Submesh s is paired with material s; a submesh with no material is left out.
				Material mat = r.sharedMaterials[s];
				if (mat == null)
					continue;
				List<CombineInstance> combine;
				if (!combiners.TryGetValue(mat, out combine))
				{
					combine = new List<CombineInstance>();
					combiners.Add(mat, combine);
				}
				ci.subMeshIndex = s;
				combine.Add(ci);
			}
		}

		//Final arrays
		Mesh[] subMeshes = new Mesh[combiners.Count];
		CombineInstance[] meshCombiners = new CombineInstance[combiners.Count];
		int z = 0;
		foreach (var kvp in combiners)
		{
			subMeshes[z] = new Mesh();
			// All submeshes that share one material become a single mesh, with the child
			// transforms already applied.
			subMeshes[z].CombineMeshes(kvp.Value.ToArray(), true); 

			meshCombiners[z] = new CombineInstance();
			meshCombiners[z].mesh = subMeshes[z];
			meshCombiners[z].subMeshIndex = 0;
			z++;
		}

		CombineResult result = new CombineResult();
		//Create new mesh
		result.mesh = new Mesh();

		//Combine submeshes into one mesh
		result.mesh.CombineMeshes(meshCombiners, false, false);
		result.mesh.name = go.name + "(Combined)";

		foreach (var m in subMeshes)
		{
			m.Clear();
			// The per-material meshes are only intermediates; their data now lives in result.mesh.
			DestroyImmediate(m);
		}

		result.materials = combiners.Keys.ToArray();
		return result;
	}

	//Context menu command
	[ContextMenu("Combine Now")]
	public void Combine ()
	{			
		var result = Combine(gameObject);
		
		//Apply
		Apply(result, gameObject, destroyAfterOptimized, shadowCasting, receiveShadow);

		//Flag as combined
		combined = true;
	}
}
