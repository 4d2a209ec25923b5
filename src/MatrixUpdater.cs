/*
 * Copies a renderer's local-to-world matrix into the _World property of that renderer's material,
 * once in Awake or every frame when everyFrame is set.
 */
using UnityEngine;

public class MatrixUpdater : MonoBehaviour
{
	public Material updatedMaterial;
	public Renderer updatedRenderer;
	public GameObject targetModel;
	public bool everyFrame;

	public void CheckFields()
	{
		Dbg.NotNull(updatedMaterial, "MatrixUpdater->updatedMaterial");
		Dbg.NotNull(updatedRenderer, "MatrixUpdater->updatedRenderer");
	}

	public void UpdateMatrix()
	{
		Dbg.NotNull(updatedMaterial, "MatrixUpdater->updatedMaterial");
		Dbg.NotNull(updatedRenderer, "MatrixUpdater->updatedRenderer");
		Dbg.NotNull(updatedRenderer.localToWorldMatrix, "MatrixUpdater->localToWorldMatrix");
		updatedMaterial.SetMatrix("_World", updatedRenderer.localToWorldMatrix);
	}

	private void Awake()
	{
		// find the renderer
		if (targetModel != null)
		{
			// Lookup order is targetModel's own renderer, then its children; without targetModel,
			// this object and its children are searched.
			updatedRenderer = targetModel.GetComponent<Renderer>();
			if (updatedRenderer == null)
			{
				updatedRenderer = targetModel.GetComponentInChildren<Renderer>();
				if (updatedRenderer == null)
				{
					Debug.LogError("ERROR: MatrixUpdater->Awake() : no renderer found");
				}
			}
		}
		else
		{
			updatedRenderer = GetComponentInChildren<Renderer>();
		}

		if (updatedRenderer)
		{
			// Renderer.material gives this renderer its own material instance, so the matrix does
			// not reach other objects sharing the asset.
			updatedMaterial = updatedRenderer.material;
		}


		CheckFields();
		if (!everyFrame)
		{
			UpdateMatrix();
		}
	}

	private void Update()
	{
		if (everyFrame)
		{
			UpdateMatrix();
		}

	}
}
