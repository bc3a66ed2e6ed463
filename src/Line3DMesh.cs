/*
 * Builds a flat ribbon with an arrowhead along a polyline in the XZ plane and shows it through the
 * MeshFilter, tinted by this object's own material copy. Init must run first; SetLine then
 * replaces the stored points and mesh, and CreateLines thins straight points, emits four vertices
 * per segment and three for the tip, and builds the triangles.
 */
using UnityEngine;
using System.Collections.Generic;

public class Line3DMesh : MonoBehaviour {

	public List<Vector3[]> lines;
	private Material m;
	private Mesh lineMesh;
	public int linewidth = 1;

	public void Init()
	{
		lines = new List<Vector3[]>();

		// Tinting a copy means SetColor affects only this object, not every renderer sharing the
		// material.
		m = new Material(this.gameObject.GetComponent<Renderer>().sharedMaterial);
																		//이 오브젝트에 붙은 컴포넌트의 머터리얼을 grid 머터리얼에 복사한다.
		gameObject.GetComponent<Renderer>().material = m;												// 복사된 머터리얼
	}

	public void SetColor(Color c)
	{
		m.color = c;
	}

	public Color GetColor () { return m.color; }

	public void SetLine(List<Vector3> line, int start = 0)
	{
		// Passes the points from start on; for example start 2 of 5 points passes the last 3.
		SetLine(line.GetRange(start,line.Count-start).ToArray());
	}
	public void SetLine(Vector3[] line)
	{
		lines.Clear();
		// The previous mesh is destroyed so replacements do not pile up; with fewer than two
		// points nothing is drawn.
		if(lineMesh != null)
			Destroy(lineMesh);
		lineMesh = null;
		if(line.Length>1)
		{
			lines.Add(line);
			Mesh m = CreateLines();
			lineMesh = m;
			GetComponent<MeshFilter>().mesh = m;
		} else
			GetComponent<MeshFilter>().mesh = null;
	}

	private Mesh CreateLines()
	{
		Mesh newMesh = new Mesh();

		//de-duplication
		for (int i = 0; i < lines.Count; i++)
		{
			Vector3[] v = lines[i];
				List<Vector3> lst = new List<Vector3>();
				// Only lines of more than four points are thinned. An interior point is dropped
				// when its neighbours lie within about a degree of a straight line (truncated
				// angle 179 or 180), and endpoints always stay.
				if(v.Length>4)
				{
				  lst.Add (v[0]);
					for(int k=1; k<v.Length-1; k++)
					{
						Vector3 v0 = v[k-1]-v[k];
						Vector3 v1 = v[k+1]-v[k];
						v0.Normalize();
						v1.Normalize();
						if(Mathf.Abs((int)Vector3.Angle(v0,v1)-180)>1)
							lst.Add (v[k]);
					}	
					lst.Add (v[v.Length-1]);
					lines[i] = lst.ToArray();
				}
		}


		int n=0;
		for(int i=0;i<lines.Count;i++)
		{
			// Four vertices per segment plus three for the arrowhead: 3 points give 2*4+3 = 11.
			n+= (lines[i].Length-1)*4;
			n+=3;
		}
		Vector3[] Vertices=new Vector3[n];
		Vector2[] UVs  =new Vector2[n];
		int vt=0;
		int ut=0;
		for (int i = 0; i < lines.Count; i++)
		{
			Vector3[] v = lines[i];


			Vector3 vector = v[1]-v[0];
			vector.Normalize();
			Vector3 horizontalRectPoint = Vector3.zero;

			// (-z, 0, x) is the direction turned 90 degrees about Y, making the ribbon flat and
			// about 2*linewidth wide.
			horizontalRectPoint.x = -vector.z;
			horizontalRectPoint.z = vector.x;

			Vector3 p1 = v[0] - (horizontalRectPoint * linewidth);
			Vector3 p2 = v[0] + (horizontalRectPoint * linewidth);

		
			for (int x=1; x<v.Length; x++)
			{

				if(x<v.Length-2)
					vector = v[x+1] - v[x];
				else 
					vector = v[x]-v[x-1];

				vector.Normalize();
				horizontalRectPoint = Vector3.zero;
				horizontalRectPoint.x = -vector.z;
				horizontalRectPoint.z = vector.x;
				
				Vertices[vt++] = p1;
				Vertices[vt++] = p2;
				
				if(x < v.Length-1)
				{
					Vector3 prev = v[x-1]-v[x] ;
					Vector3 next = v[x+1] - v[x] ;
					prev.Normalize();
					next.Normalize();
					// Joint points lie on the bisector of both segments. A straight joint gives
					// zero, so the side vector is used instead, and the sign of the cross product
					// picks p2's side so quads keep one winding.
					Vector3 nrm = (prev + next).normalized;
					if(nrm == Vector3.zero)
						nrm = -horizontalRectPoint;
					if(Vector3.Cross(prev,next).y > 0)
					{
								Vertices[vt++] = p2 = v[x] + nrm * linewidth;
								Vertices[vt++] = p1 = v[x] - nrm * linewidth;
					}else
					{
								Vertices[vt++] = p2 = v[x] - nrm * linewidth;
								Vertices[vt++] = p1 = v[x] + nrm * linewidth;
					}


				}
				else
				{
			
					Vertices[vt++] = v[x] + horizontalRectPoint * linewidth;
					Vertices[vt++] = v[x] - horizontalRectPoint * linewidth;

					// p1 and p2 widen to plus or minus 2*linewidth as the arrowhead base, and its
					// tip lies 1.5*linewidth past the last point.
					p2 = v[x] + horizontalRectPoint *linewidth*2;
					p1 = v[x] - horizontalRectPoint * linewidth*2;
				}
				UVs[ut++] = new Vector2(0.0f, 0.0f);
				UVs[ut++] = new Vector2(0.0f, 1.0f);
				UVs[ut++] = new Vector2(1.0f, 1.0f);
				UVs[ut++] = new Vector2(1.0f, 0.0f);
			}

			Vertices[vt++] = p1;
			Vertices[vt++] = p2;
			Vertices[vt++] = v[v.Length-1] + (v[v.Length-1]-v[v.Length-2]).normalized * linewidth * 1.5f;


			UVs[ut++] = new Vector2(1.0f, 0.25f);
			UVs[ut++] = new Vector2(1.0f, 0.25f);
			UVs[ut++] = new Vector2(1.0f, 0.25f);
		}
		
		newMesh.vertices = Vertices;
		newMesh.uv       = UVs;

		int m=0;
		for (int i = 0; i < lines.Count; i++)
		{
			int tT =0;
			int[]T=new int[6*(lines[i].Length-1)+3];
			Vector3[] v = lines[i];

			for (int x=0; x<v.Length-1; x++)
			{
			
				// Vertices run old p1, old p2, new p2, new p1, so triangles 0-1-2 and 0-2-3 fill
				// the quad; m is the running vertex base.
				T[tT++]= 0+m;T[tT++]= 1+m;T[tT++]= 2+m;T[tT++]= 0+m;T[tT++]= 2+m;T[tT++]= 3+m;
				m+=4;
			}
			T[tT++]= 0+m; T[tT++]= 1+m; T[tT++] = 2+m;


			newMesh.triangles=T;// Array list holding the index information
		}

		newMesh.RecalculateNormals();
		newMesh.RecalculateBounds();
		newMesh.Optimize();

		return newMesh;
	}

	private Mesh CreateMesh ( float width, float height )
	{
		// Create a new plane mesh object and name it.
		Mesh m=new Mesh(); m.name="ScriptedMesh";

		// Here we setup the Vertices of the mesh, these will be the corners of our plane.
		
		m.vertices    = new Vector3[] { new Vector3(-width,-height,0.01f), new Vector3(width,-height,0.01f), new Vector3(width,height,0.01f), new Vector3(-width,height,0.01f) }; 
		
		// Here we setup the UV's, which tells the shader what to do with the texture and defines the order its used.
		
		m.uv          = new Vector2[]	{ new Vector2(0,0), new Vector2(0,1), new Vector2(1,1), new Vector2(1,0)};
		m.triangles	  = new int[]       { 0, 1, 2, 0, 2, 3 };// Array list holding the index information 
		
		// Finally we recalculate the normals of the mesh and return it.
		
		m.RecalculateNormals();
		
		return m;
	}

	// Update is called once per frame
	void Update () {

	}
}
