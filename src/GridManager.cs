using UnityEngine;
using System.Collections.Generic;
public class GridManager {

	public static GridManager instance;

	public static int SUB_GRIDS = 4;
	
	public int cellW, cellH;
	
	/// <summary>
	/// sub cell dims
	/// </summary>
	public int subCellW;
	
	private GameObject terrain;
	
	/// <summary>
	/// The base Y level of the terrain.
	/// </summary>
	public float baseY;
	

	/// <summary>
	/// Gets the cell dims.
	/// </summary>
	/// <value>The X dim.</value>
	public int cellX;
	public int cellY;
	
	private Vector3 gridLL, gridUR, gridLR, gridUL;
	public float gridW, gridH;

	/// <summary>
	/// The gridbase.
	/// </summary>
	private GameObject gridbase;
	
	private List<GridCell> cells;
	
	public Bounds bounds;
	
	/// <summary>
	/// Destroy this instance.
	/// </summary>
	public void Destroy() {
		instance = null;
	}
	
	/// <summary>
	/// Inits the sub grid, get size and pos data, generate cubes under terrain
	/// </summary>
	/// <param name="ter">Ter.</param>
	public void Init(GameObject ter) {
		// Set before generate and before any snapping, because GetObjectGridRect reads the static
		// instance.
		instance = this;
		terrain = ter;
		
		bounds = terrain.transform.Find("bounds").GetComponent<BoxCollider>().bounds;

		baseY = ter.transform.localPosition.y;

		gridLL = bounds.min;
		gridUR = bounds.max;
		
		// Corners are flattened onto y = 0 so that grid comparisons only use x and z.
		gridLL.y = 0;
		gridUR.y = 0;
		
		gridLR = new Vector3(gridUR.x, 0, gridLL.z);
		gridUL = new Vector3(gridLL.x, 0, gridUR.z);
		
		gridW = (gridUR.x - gridLL.x);
		gridH = (gridUR.z - gridLL.z);
		
		GameObject gcell = (GameObject) Resources.Load("prefabs/util/gridblock");
		
		// The cell size comes from the prefab's first child scale, truncated to int.
		cellW = (int)gcell.transform.GetChild(0).localScale.x;
		cellH = (int)gcell.transform.GetChild(0).localScale.z;
		
		subCellW = cellW / SUB_GRIDS;
		
		generate(gcell);
	}
	
	
	/// <summary>
	/// Snaps to grid.
	/// </summary>
	/// <param name="mapo">Mapo.</param>
	public void SnapToGrid(MapObject mapo) {
		Rect r = GetObjectGridRect(mapo.grids);
		
		float xDelta = 0, zDelta = 0;
		
		if(r.xMax > gridUR.x) xDelta = gridUR.x - r.xMax;
		else if(r.xMin < gridLL.x) xDelta = gridLL.x - r.xMin;
		
		
		if(r.yMax > gridUR.z) zDelta = gridUR.z - r.yMax;
		else if(r.yMin < gridLL.z) zDelta = gridLL.z - r.yMin;
		

		GameObject go = mapo.gameObject;
		// Each axis is shifted only enough to bring the object's rect back inside the grid. This
		// happens before ToggleCells so the cells are matched at the new position.
		go.transform.position = new Vector3(go.transform.position.x + xDelta, go.transform.position.y, go.transform.position.z + zDelta);
		
		ToggleCells(mapo.grids, false);
	}
	
	public GridCell GetClosestGridCell(Vector3 p) {
		float d;
		float mind = float.MaxValue;
		// Throws when cells is empty. This is a linear scan over every cell.
		GridCell closestCell = cells[0];
		foreach(GridCell gc in cells) {
			d = Vector3.Distance(p, gc.p);
			if(d < mind) {
				mind = d;
				closestCell = gc;
			}
		}
		
		return closestCell;
	}
	
	/// <summary>
	/// Gets the grid cell from point.
	/// </summary>
	/// <returns>The grid cell from point.</returns>
	/// <param name="p">P.</param>
	public GridCell GetGridCellFromPoint(Vector3 p) {
		return GetGridCellFromPoint(new Vector2(p.x, p.z));
	}
	
	public GridCell GetGridCellFromPoint(Vector2 p) {
		int x = Mathf.FloorToInt((p.x - gridLL.x) / cellW);
		int y = Mathf.FloorToInt((p.y - gridLL.z) / cellH);
		if(x < 0 || x >= cellX) return null;
		int index = (int)(y * cellX + x);

		if(index >= 0 && index < cells.Count) {
			return cells[index];
		}
		else return null;
	}
	
	/// <summary>
	/// Pointes the is on grid.
	/// </summary>
	/// <returns><c>true</c>, if is on grid was pointed, <c>false</c> otherwise.</returns>
	/// <param name="p">P.</param>
	public bool PointIsOnGrid(Vector3 p) {
		Vector2 p2 = new Vector2(p.x, p.z);
		
		foreach(GridCell gc in cells) {
			// Linear test against every cell rect, with the point taken on the x/z plane.
			if(gc.r.Contains(p2)) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Gets the object grid rect.
	/// </summary>
	/// <returns>The object grid rect.</returns>
	/// <param name="grids">Grid GameObjects of the map object.</param>
	public static Rect GetObjectGridRect(List<GameObject> grids) {
		Rect r = new Rect();
		r.xMin = float.MaxValue;
		r.xMax = float.MinValue;
		r.yMin = float.MaxValue;
		r.yMax = float.MinValue;
		
		foreach(GameObject go in grids) {
			Transform t = go.transform;
			
			if(t.position.x < r.xMin) r.xMin = t.position.x;
			if(t.position.x > r.xMax) r.xMax = t.position.x;
			if(t.position.z < r.yMin) r.yMin = t.position.z;
			if(t.position.z > r.yMax) r.yMax = t.position.z;
		}
		
		// Grid positions are taken as the min corner of their cell, so one cell size is added to
		// reach the far edge. This reads the static instance, which Init must already have set.
		r.xMax += GridManager.instance.cellW;
		r.yMax += GridManager.instance.cellH;
		
		return r;
	}
	
	/// <summary>
	/// Generates the grid.  Populates list of blocks, applies adjacent SubGridCell info, etc
	/// </summary>
	/// <param name="gcell">Gcell.</param>
	private void generate(GameObject gcell) {
		gridbase = new GameObject("gridbase");
		gridbase.transform.position = Vector3.zero;
		cells = new List<GridCell>();
		cellX = cellY = 0;
		float x = 0, y = 0;
		
		y = gridLL.z;
		
		while(y < gridUR.z) {
			
			x = gridLL.x;
			
			// Reset per row, so after the loops cellX holds the column count that
			// GetGridCellFromPoint uses for row-major indexing.
			cellX = 0;
			
			while(x < gridUR.x) {
				GameObject c = (GameObject) Object.Instantiate(gcell);
				c.transform.parent = gridbase.transform;
				c.transform.position = new Vector3(x, 0, y);
				c.tag = "Grid";
			
				c.transform.GetChild(0).gameObject.tag = "Grid";
				c.transform.GetChild(0).gameObject.GetComponent<Renderer>().enabled = false;
				
				GridCell cell = new GridCell();
				
				cell.go = c;
				cell.mapGO = null;
				
				cell.p = c.transform.Find("model").position;
				
				// Cells are square: center and rect use cellW on both axes, and center is offset
				// half a cell from p toward +x and +z.
				cell.center = new Vector3(cell.p.x + this.cellW / 2, cell.p.y, cell.p.z + this.cellW / 2);
				
				cell.r = new Rect(cell.p.x - this.cellW / 2f, cell.p.z - this.cellW / 2f, this.cellW, this.cellW);
				
				cell.sub = new SubGridCell[GridManager.SUB_GRIDS];
				
				int subHalf = GridManager.SUB_GRIDS / 2;
				// Sub-cells split the cell into a subHalf by subHalf block, so with SUB_GRIDS 4
				// and cellW 50 each sub-cell is 25 wide. This differs from subCellW, which divides
				// by SUB_GRIDS.
				int subW = (int)(cellW / subHalf);
				
				for(int f = 0; f < subHalf; f++) {
					for(int ff = 0; ff < subHalf; ff++) {
						SubGridCell s = new SubGridCell();

						
						s.r = new Rect(
							cell.p.x - this.cellW / 2f + (subW * ff), 
							cell.p.z - this.cellW / 2f + (subW * f), 
							subW,
							subW
						);
						
						s.debugV1 = c.transform.Find("s" + (f * subHalf + ff)).gameObject;
						s.debugV1.SetActive(false);
						
						s.debugV2 = c.transform.Find("f" + (f * subHalf + ff)).gameObject;
						s.debugV2.SetActive(false);
						
						s.isFull = false;
						s.isTarg = false;
						s.targObj = null;
						s.fillObj = null;
						
						// f is the z row and ff the x column, so index 0 is low x/low z, 1 high
						// x/low z, 2 low x/high z, 3 high x/high z. GetTargetCell relies on this
						// order.
						cell.sub[f * subHalf + ff] = s;
					}
				}
				
				c.name = "g_" + (int)cell.p.x + "_" + (int)cell.p.z;
				cell.isOpen = true;
				// Cells are added row by row from low z, so a cell's list index is row * cellX +
				// column.
				cells.Add(cell);
				x += cellW;
				cellX ++;
			}
			
			y += cellH;
			cellY++;
		}
		
		// The last row and column can run past the bounds, so the corners are widened to cover
		// every whole cell. SnapToGrid clamps against these widened corners.
		foreach(GridCell gc in cells) {
			if(gc.p.z + cellH > gridUR.z) {
				gridUR.z = gc.p.z + cellH;
				gridUL.z = gridUR.z;
			}
			if(gc.p.x + cellW > gridUR.x) {
				gridUR.x = gc.p.x + cellW;
				gridLR.x = gridUR.x;
			}
			
			if(gc.p.z < gridLL.z) {
				gridLL.z = gc.p.z;
				gridLR.z = gc.p.z;
			}
			if(gc.p.x < gridLL.x) {
				gridLL.x = gc.p.x;
				gridUL.x = gc.p.x;
			}
		}
	}
	
	/// <summary>
	/// Gets the target sub cell.  Returns best SubGridCell for a given point
	/// </summary>
	/// <returns>The target cell.</returns>
	/// <param name="p">P.</param>
	public SubGridCell GetTargetCell(Vector3 p) {
		Vector2 p2 = new Vector2(p.x, p.z);
		
		GridCell gridCell = GetGridCellFromPoint(p2);
		
		if(gridCell != null) {
			// d is center minus point, so d.y > 0 means the point lies at lower z and d.x > 0 at
			// lower x. For a center of (25,25) and a point of (10,40), d is (15,-15), which picks
			// sub[2].
			Vector2 d = (gridCell.r.center - p2);
			
			if(d.y > 0) {
				//top
				if(d.x > 0) {
					return gridCell.sub[0];
				}
				else {
					return gridCell.sub[1];
				}
			}
			else {
				//bottom
				if(d.x > 0) {
					return gridCell.sub[2];
				}
				else {
					return gridCell.sub[3];
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Checks the can drop.
	/// </summary>
	/// <returns><c>true</c>, if can drop was checked, <c>false</c> otherwise.</returns>
	/// <param name="mapo">Mapo.</param>
	public bool CheckCanDrop (MapObject mapo) {
		bool b = true;
		
		List<GameObject> list = mapo.grids;
		
		float d = 2.0f;
		float ld;
		bool foundGrid = false;
		
		// Every grid object must be within 2 units of some cell, and no cell within that range may
		// be closed. An empty list returns true.
		foreach(GameObject go in list) {
			foundGrid = false;
			foreach(GridCell cell in cells) {
				ld = Vector3.Distance(cell.p, go.transform.position);
				if(ld < d) {
					foundGrid = true;
					if(!cell.isOpen) {
						b = false;
					}
				}
			}
			if(!foundGrid) b = false;
		}
		
		return b;
	}
	

	/// <summary>
	/// Toggles the cells to be open or closed to building.
	/// </summary>
	/// <param name="grids">Grid GameObjects of actual map object.</param>
	/// <param name="isOpenSet">Toggle to make cells open or closed.</param>
	public void ToggleCells(List<GameObject> grids, bool isOpenSet) {
		float d1 = 2.0f;

		float d2, md2 = float.MaxValue;
		GridCell closestCell = null;
		
		bool foundGrid = false;
		
		foreach(GameObject go in grids) {
			foundGrid = false;
			foreach(GridCell cell in cells) {
					d2 = Vector3.Distance(cell.p, go.transform.position);
					if(d2 < md2) {
						md2 = d2;
						closestCell = cell;
					}
				
				if(d2 < d1) {
					cell.isOpen = isOpenSet;
					foundGrid = true;
					if(!isOpenSet) {
						cell.mapGO = go.transform.parent.gameObject;
					}
					else {
						cell.mapGO = null;
					}
					// Only the first cell within range is set for each grid object. When closing a
					// cell, the owner stored is the grid object's parent.
					break;
				}
				
			}
		}
	}
	
	/// <summary>
	/// Gets the height of point on terrain
	/// </summary>
	/// <returns>The ht.</returns>
	/// <param name="p">P.</param>
	public static float GetTerrainHt(Vector3 p) {
		return 0;
	}
}
