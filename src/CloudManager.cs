/*
 * Keeps a fixed number of cloud copies drifting along the local z axis of cloudbase, recycling
 * each one that passes finishZ by destroying it and spawning a replacement at regenZ. Start loads
 * the prefab variants and spawns the first set; GenRandomCloud builds every cloud, and Update and
 * OnDestroy walk the curclouds and cloud_speed arrays, which share indexes.
 */
using System;
using UnityEngine;

public class CloudManager : MonoBehaviour
{
	private GameObject[] kunigo;

	public GameObject cloudbase;

	public Texture[] cloudtex;

	private GameObject[] curclouds;

	private float[] cloud_speed;

	public bool setRandomColor;

	private int nCloudT = 1;

	public int genCloudN = 12;

	public int genWidth = 5000;

	public int genLength = 10000;

	public int genHt = 200;

	public int regenZ = -12000;

	public int finishZ = 10000;

	public float posHigh = 7000f;

	public float posLow = -500f;

	public string prefix = "cloud";

	public float speed = 100f;

	public float speedAlt = 10f;

	private int CLOUD_VAR = 4;

	private void Start()
	{
		nCloudT = cloudtex.Length;
		kunigo = new GameObject[CLOUD_VAR];
		for (int i = 0; i < CLOUD_VAR; i++)
		{
			// Loads CLOUD_VAR prefabs named with prefix and a number from 1 up, e.g. FXs/cloud1 to
			// FXs/cloud4 with the default prefix.
			kunigo[i] = (GameObject)Resources.Load(string.Format("FXs/{0}{1}", new object[2] { prefix, i + 1 }));
		}
		curclouds = new GameObject[genCloudN];
		cloud_speed = new float[genCloudN];
		for (int j = 0; j < genCloudN; j++)
		{
			// The first clouds start at a random z in [-genLength, genLength) rather than at
			// regenZ, so the sky is filled from the first frame.
			curclouds[j] = GenRandomCloud(false);
			cloud_speed[j] = UnityEngine.Random.Range(speed - speedAlt, speed + speedAlt);
		}
	}

	private GameObject GenRandomCloud(bool AtFront)
	{
		GameObject cloud = UnityEngine.Object.Instantiate(kunigo[UnityEngine.Random.Range(0, CLOUD_VAR)]);
		cloud.transform.parent = cloudbase.transform;
		float x = 0f;
		// Clouds right of center are pushed out by posHigh and the rest by posLow, leaving a gap
		// around the scene; e.g. spreadX = 1200 gives x = 8200, spreadX = -800 gives x = -1300.
		float spreadX = UnityEngine.Random.Range(-genWidth, genWidth);
		x += spreadX + ((!(spreadX > 0f)) ? posLow : posHigh);
		cloud.transform.localPosition = new Vector3(x, UnityEngine.Random.Range(-genHt, genHt), AtFront ? regenZ : UnityEngine.Random.Range(-genLength, genLength));
		cloud.transform.localEulerAngles = new Vector3(0f, 270f, 0f);
		// Each cloud gets its own material copy, so its texture and tint change only that cloud.
		Material material = new Material(cloud.GetComponent<Renderer>().sharedMaterial);
		material.mainTexture = cloudtex[UnityEngine.Random.Range(0, cloudtex.Length)];
		if (setRandomColor)
		{
			float shade = UnityEngine.Random.Range(0.2f, 0.99f);
			material.SetColor("_TintColor", new Color(shade, shade, shade, 0.25f));
		}
		cloud.GetComponent<Renderer>().material = material;
		return cloud;
	}

	private void Update()
	{
		float deltaTime = UnityEngine.Time.deltaTime;
		for (int i = 0; i < curclouds.Length; i++)
		{
			curclouds[i].transform.localPosition += Vector3.forward * (cloud_speed[i] * deltaTime);
			// A cloud past finishZ is replaced in the same slot at regenZ with a newly rolled
			// speed, so the count stays at genCloudN.
			if (curclouds[i].transform.localPosition.z > finishZ)
			{
				UnityEngine.Object.DestroyImmediate(curclouds[i]);
				curclouds[i] = GenRandomCloud(true);
				cloud_speed[i] = UnityEngine.Random.Range(speed - speedAlt, speed + speedAlt);
			}
		}
	}

	private void OnDestroy()
	{
		for (int i = 0; i < curclouds.Length; i++)
		{
			UnityEngine.Object.DestroyImmediate(curclouds[i]);
			curclouds[i] = null;
		}
	}
}
