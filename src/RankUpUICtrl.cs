/*
 * Shows a rank change as digit meshes in front of the main camera. The static Init spawns the
 * RankUp prefab under the camera and stores both ranks. ActivateNum shows the old rank's digits,
 * ActivateNewNum clears them and shows the new rank's, and Centering spreads the ToCenter objects
 * to fit the new rank's length. Start and Update are empty, so the display changes only when these
 * methods are called.
 */
using UnityEngine;


public class RankUpUICtrl : MonoBehaviour {
    public int Rank;
    public int NewRank;
    public GameObject[] Nums;
    public Texture[] texs;
    public GameObject[] ToCenter;
    public float RankTxtOffset = 1.0f;

    // Use this for initialization
    void Start()
    {
        
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public static void Init(int rank, int newRank)
    {
        // The prefab is loaded by path from a Resources folder. Parenting it to the camera with
        // zero local position and rotation keeps the display fixed on screen.
        GameObject go = Instantiate(Resources.Load("prefabs/clips/RankUp")) as GameObject;
        go.transform.parent = Camera.main.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.GetComponent<RankUpUICtrl>().Rank = rank;
        go.GetComponent<RankUpUICtrl>().NewRank = newRank;
    }
    public void ClearNums()
    {
        for (int i = 0; i < Nums.Length; i++)
        {
            Nums[i].SetActive(false);
        }
    }
    public void ActivateNum()
    {

        
        // Each character's code minus 48, the code of '0', gives the digit, which indexes texs.
        // Nums needs one slot per digit and texs one texture per digit from 0 to 9; rank 35 puts
        // texs[3] on Nums[0] and texs[5] on Nums[1].
        string st = Rank.ToString();
        for (int j = 0; j < st.Length; j++)
        {
            Nums[j].SetActive(true);
            int i = System.Convert.ToInt32(st[j])-48;
            Debug.Log(i);
            Nums[j].GetComponent<Renderer>().material.mainTexture = texs[i];
        }
    }
    public void Centering()
    {
        // The width is the new rank's digit count plus 4. NewRank 12 with offset 1 gives a width
        // of 6, which places ToCenter[0] at x -3, ToCenter[1] at -2 and so on, all 4 units ahead.
        int rankLength = NewRank.ToString().Length;

        int arraySize = rankLength+4;
        for(int i=0; i< ToCenter.Length; i++)
        {
            ToCenter[i].transform.localPosition = new Vector3(-(RankTxtOffset*(float)arraySize*0.5f)+RankTxtOffset*(float)i, 0, 4.0f);
        }
    }

    public void ActivateNewNum()
    {
        // Clearing first hides digits left over when the new rank has fewer digits than the old
        // one.
        ClearNums();
        string st = NewRank.ToString();
        for (int j = 0; j < st.Length; j++)
        {
            Nums[j].SetActive(true);
            int i = System.Convert.ToInt32(st[j])-48;
            Debug.Log(i);
            Nums[j].GetComponent<Renderer>().material.mainTexture = texs[i];
        }
    }
}
