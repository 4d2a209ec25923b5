/*
 * Refreshes seven text labels every frame with counts of loaded objects by type. The counts come
 * from Resources.FindObjectsOfTypeAll, which also finds assets and inactive objects outside the
 * scene, so a count that keeps rising shows objects still held. Each call scans every object,
 * which is costly per frame.
 */
using UnityEngine;

public class DetectLeaks : MonoBehaviour {
	
	public SpriteText all;
	public SpriteText textures;
	public SpriteText audioClips;
	public SpriteText meshes;
	public SpriteText materials;
	public SpriteText gameobjects;
	public SpriteText components;
	
	void Update () {
		all.Text = "All : " + Resources.FindObjectsOfTypeAll(typeof(Object)).Length;
		textures.Text = "Textures : " + Resources.FindObjectsOfTypeAll(typeof(Texture)).Length;
		audioClips.Text = "AudioClips : " + Resources.FindObjectsOfTypeAll(typeof(AudioClip)).Length;
		meshes.Text = "Meshes : " + Resources.FindObjectsOfTypeAll(typeof(Mesh)).Length;
		materials.Text = "Materials : " + Resources.FindObjectsOfTypeAll(typeof(Material)).Length;
		gameobjects.Text = "GameObjects : " + Resources.FindObjectsOfTypeAll(typeof(GameObject)).Length;
		components.Text = "Components : " + Resources.FindObjectsOfTypeAll(typeof(Component)).Length;
	}
}
