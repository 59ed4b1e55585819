/*
 * Builds tire-mark meshes from sections added by AddSkidMark, with one record and one child mesh
 * object for each ground transform. Each section holds a point lifted off the ground, a sideways
 * vector, an alpha from intensity and a time. UpdateMesh turns a record's sections into a strip of
 * quads in the ground's local space, leaving out the quads across gaps listed in skidmarksPieces.
 * A count over all grounds caps the sections at maxMarks by trimming the oldest section of the
 * first or the second record.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class Skidmarks : MonoBehaviour {


	public static Skidmarks Instance;


	public class markSection {
		
		public Vector3 pos;
		public Color color;
		public float time;

		/// <summary>
		/// Vertices sit at pos plus and minus xDir, so the strip is twice markWidth wide.
		/// </summary>
		public Vector3 xDir;

		public markSection() {

			pos = Vector3.zero;
		}
	}

	public class skidmark {
		
		public Transform trans;
		public Mesh mesh;
		public List<markSection>  markSections;

		/// <summary>
		/// An entry e hides the quad joining sections e - 1 and e. The last entry moves to Count +
		/// 1 as each section is added, staying past the newest quad, and a gap pushes a new entry.
		/// Example: sections 0 to 4, a gap, then section 5 give entries 5 and 6, so quad 4 is not
		/// drawn.
		/// </summary>
		public List<int>  skidmarksPieces = new List<int>();

		public skidmark(Transform t, Mesh m) {
			
			trans = t;
			mesh = m;
			markSections = new List<markSection>();
		}


	}

	private int allSkidmarkSections;
	public Material material;
	public LayerMask layerMask;
	private List<skidmark> skidmarks = new List<skidmark>();

	public int maxMarks = 1024;
	public float markWidth = 0.2f;
	public float groundOffset = 0.02f;
	public float minDistance = 0.1f;


	private void Awake () {

		Instance = this;
	}

	public void AddSkidMark (Transform ground, Vector3 pos, Vector3 normal, Vector3 direction, float intensity) {

		// ~mask & bit is non-zero only when the ground's layer is outside layerMask, so such hits
		// are ignored.
		if ((~layerMask.value & (1 << ground.gameObject.layer)) > 0) {
			return;
		}

		// Intensity under 0.1 adds nothing, and values above 1 are clamped to full alpha.
		if (intensity < 0.1f) {
			return;
		}

		intensity = Mathf.Clamp01(intensity);

		//		 	Search if the ground already has some marks in the scene
		bool newMark = true;
		int g = 0;


		for (int z = 0; z < skidmarks.Count; z++) {
			if (ground == skidmarks[z].trans) {
				newMark = false;
				g = z;
			}
		}

		//		 	If it didn't find a skidmark object for the ground, create a new one
		if (newMark == true) {

			// The child copies the ground's position and rotation with unit local scale, so
			// vertices built in ground-local space line up; MarkDynamic hints that the mesh is
			// rewritten often.
			GameObject o = new GameObject();
			o.transform.position = ground.position;
			o.transform.rotation = ground.rotation;
			o.transform.SetParent(ground);
			o.transform.localScale = Vector3.one;
			o.name = "Skidmark";
			MeshFilter m = o.AddComponent< MeshFilter >();
			m.mesh.MarkDynamic();
			MeshRenderer r = o.AddComponent< MeshRenderer >();
			r.material = material;
			skidmarks.Add(new skidmark(ground, m.mesh));
			g = skidmarks.Count - 1;
		}

		//		 	If this mark isn't too close to the last mark, add a new section to the skidmark
		if (skidmarks[g].markSections.Count > 0) {

			// A gap means the newest section is older than one frame plus 0.1 s.
			if (skidmarks[g].markSections[skidmarks[g].markSections.Count - 1].time + Time.deltaTime + 0.1f < Time.time) {
				if (skidmarks[g].skidmarksPieces.Count == 0) {
					skidmarks[g].skidmarksPieces.Add(skidmarks[g].markSections.Count + 1);
				} else if (skidmarks[g].skidmarksPieces[skidmarks[g].skidmarksPieces.Count - 1] != skidmarks[g].markSections.Count + 1) {
					skidmarks[g].skidmarksPieces.Add(skidmarks[g].markSections.Count + 1);
				}
			}

			if (skidmarks[g].skidmarksPieces.Count == 0) {
				skidmarks[g].skidmarksPieces.Add(skidmarks[g].markSections.Count + 1);
			}
				
			// Points too close to the last one return here, after the gap entries are recorded.
			if (Vector3.Distance(pos + normal * groundOffset, skidmarks[g].markSections[skidmarks[g].markSections.Count - 1].pos) < minDistance) {
				return;
			}
				
			skidmarks[g].skidmarksPieces[skidmarks[g].skidmarksPieces.Count - 1] = skidmarks[g].markSections.Count + 1;

		}

		skidmarks[g].markSections.Add(new markSection());
		allSkidmarkSections++;

		markSection section = skidmarks[g].markSections[skidmarks[g].markSections.Count - 1];
		section.pos = pos + normal * groundOffset;
		section.color = new Color(1, 1, 1, intensity);
		section.time = Time.time;
		// Crossing travel direction with the normal gives the sideways axis of the strip.
		section.xDir = Vector3.Cross(direction, normal).normalized * markWidth;

		UpdateMesh(skidmarks[g], ground);

		//		 	Remove parts of the skidmarks if there are more than the maximum
		if (allSkidmarkSections > maxMarks) {

			// The first record is trimmed unless it is the one just drawn and another exists, in
			// which case the second is trimmed.
			if (skidmarks.Count > 1 && g == 0) {
				g = 1;
			} else {
				g = 0;
			}

			if (skidmarks[g].markSections.Count > 2) {
				// Each entry is lowered by one so it points at the same sections after the oldest
				// is removed.
				for (int i = 0; i < skidmarks[g].skidmarksPieces.Count; i++) {
					if (skidmarks[g].skidmarksPieces[i] > 1) {
						skidmarks[g].skidmarksPieces[i]--;
					} else {
						skidmarks[g].skidmarksPieces.RemoveAt(0);
						skidmarks[g].skidmarksPieces[i]--;
					}
				}
					
				skidmarks[g].markSections.RemoveAt(0);
				allSkidmarkSections--;
				// The trimmed record is drawn again without its oldest section, while its ground
				// is there.
				if (skidmarks[g].trans != null)
					UpdateMesh(skidmarks[g], skidmarks[g].trans);
			} else {
				// With two or fewer sections the whole record is dropped from the list, with its
				// sections and the mesh object under its ground.
				allSkidmarkSections -= skidmarks[g].markSections.Count;
				if (skidmarks[g].trans != null)
					Destroy(skidmarks[g].trans.Find("Skidmark").gameObject);
				skidmarks.RemoveAt(g);
			}
		}
	}

	/// <summary>
	/// Two vertices per section, turned into the ground's local space so the mark moves with the
	/// ground.
	/// </summary>
	private void UpdateMesh (skidmark skid, Transform ground) {

		skid.mesh.Clear();

		Vector3[] v = new Vector3[skid.markSections.Count * 2];
		Color[] c = new Color[skid.markSections.Count * 2];

		for (int i = 0; i < skid.markSections.Count; i++) {

			v[i * 2] = ground.InverseTransformPoint(skid.markSections[i].pos + skid.markSections[i].xDir);
			v[i * 2 + 1] = ground.InverseTransformPoint(skid.markSections[i].pos - skid.markSections[i].xDir);

			c[i * 2] = skid.markSections[i].color;
			c[i * 2 + 1] = skid.markSections[i].color;

		}
			
		int skidPieceIndex = 0;
		// Sized for Count quads but only Count - 1 can be filled; skipped and spare slots stay 0,
		// giving triangles of zero area on vertex 0.
		int[] t = new int[(skid.markSections.Count) * 6];

		for (int i = 0; i < t.Length / 6 - 1; i++) {
			if (skid.skidmarksPieces.Count > skidPieceIndex && skid.skidmarksPieces[skidPieceIndex] - 1 == i) {
				skidPieceIndex++;
			} else {
				// Quad i uses vertices 2i to 2i+3 as triangles (2i+2, 2i+1, 2i) and (2i+3, 2i+1,
				// 2i+2).
				t[i * 6] = (i * 2) + 2;
				t[i * 6 + 1] = (i * 2) + 1;
				t[i * 6 + 2] = (i * 2);

				t[i * 6 + 3] = (i * 2) + 3;
				t[i * 6 + 4] = (i * 2) + 1;
				t[i * 6 + 5] = (i * 2) + 2;
			}
		}

		Vector2[] u = new Vector2[skid.markSections.Count * 2];

		// Each group of four vertices, two sections, gets corners (0,0), (1,0), (0,1), (1,1); with
		// an odd section count the last two keep (0,0).
		for (int i = 0; i < u.Length / 4; i++) {
			
			u[i * 4] = new Vector2(0, 0);
			u[i * 4 + 1] = new Vector2(1, 0);
			u[i * 4 + 2] = new Vector2(0, 1);
			u[i * 4 + 3] = new Vector2(1, 1);
		}

		// Vertices go in before triangles so every index is valid against the new array after
		// Clear.
		skid.mesh.vertices = v;
		skid.mesh.uv = u;
		skid.mesh.triangles = t;
		skid.mesh.colors = c;
		skid.mesh.RecalculateNormals();
	}
}
