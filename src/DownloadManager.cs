/*
 * Fetches the game's listed data files over HTTPS, stores them under a per-platform documents
 * folder, and loads textures, text and asset bundles back from it. Init resets the counters, sums
 * the listed sizes and picks a random resource server. DownloadGameData is then called repeatedly,
 * and each call either skips an item whose stored version and size are current, starts one WWW
 * request in a coroutine, or, once that request is done, writes the bytes and records version and
 * size in PlayerPrefs. All state is static, so only one download runs at a time, and on-disk names
 * have their last path segment passed through xUtil.encrypt_str with xkey.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Net.Sockets;
using UnityEngine;
using System.Text.RegularExpressions;

public class DownloadManager : MonoBehaviour
{
    private static string host = "resources.example";
    private static int port = 12070;
    private static string xkey = "FILENAME_KEY_PLACEHOLDER";
	
    private static uint contentLength;
    private static int n = 0;
    private static int read;
    /// <summary>
    /// readTotal counts bytes received plus the listed sizes of skipped items, and readTotalFrom is
    /// the sum of all listed sizes, set by Init.
    /// </summary>
    public static int readTotal = 0;
    public static int readTotalFrom = 0;
    private static NetworkStream networkStream;
    private static MemoryStream memStream;
    private static Socket client;

    private static int step;
    private static float elap; // elap time
    /// <summary>
    /// Set on a failed request or on any exception in DownloadGameData; nothing in this class
    /// resets it to false.
    /// </summary>
    public static bool HasError = false;

    /// <summary>
    /// True from the moment a request is started until its data is saved or it fails, and it
    /// selects which branch DownloadGameData takes.
    /// </summary>
    private static bool downloadInit = false;
    private static int dlItemIndex;
    private static int dlItemTotal;

    private static bool isDoneWWW = false;
    private static WWW clientWWW;

    public static UnityEngine.Object loadedObject;
    public static List<UnityEngine.Object> loadedObjectArray;
    /// <summary>
    /// Bundle kept open between OpenAsset and CloseAsset so that SetAsset can pull several assets
    /// from it.
    /// </summary>
    private static AssetBundle openBundle;

    /// <summary>
    /// Must run before DownloadGameData. Random.Range with int bounds excludes the upper bound, so
    /// any listed server can be chosen. If downloadData is null, the item total and the size sum
    /// keep their previous values.
    /// </summary>
    public static void Init()
    {
        step = 0;
        elap = 0;
        dlItemIndex = 0;
        readTotal = 0;
        downloadInit = false;

        downloadDataObject dtdat = DataMaster.instance.downloadData;
        if (dtdat != null) {
            dlItemTotal = dtdat.dlItems.Count;
            readTotalFrom = 0;
            for (int a = 0; a < dlItemTotal; a ++) {
                readTotalFrom += dtdat.dlItems[a].filesize;
            }
        }

        int ix = UnityEngine.Random.Range(0, DataMaster.instance.systemData.resourceServer.Count);
        host = DataMaster.instance.systemData.resourceServer[ix];
        port = DataMaster.instance.systemData.resourcePort;
    }

    /// <summary>
    /// Fraction of the listed total covered so far: with sizes 100, 200 and 300, skipping the first
    /// item gives 100 / 600 ≈ 0.17.
    /// </summary>
    public static float progress {
        get {
            return (float)(readTotal) / (float)readTotalFrom;
        }
    }

    /// <summary>
    /// Advances at most one item per call and returns true once dlItemIndex reaches dlItemTotal.
    /// </summary>
    public static bool DownloadGameData(MonoBehaviour top)
    {
        downloadDataObject dtdat = DataMaster.instance.downloadData;

        bool done = false;
        if (dtdat != null && dlItemIndex < dtdat.dlItems.Count) {

            List<downloadItemObject> dlitems = dtdat.dlItems;
            int ix = dlItemIndex;

            if (!downloadInit) {

                string filename = dlitems[ix].name;
                string saveto = GetDocumentsPath() + "/"
                              + dlitems[ix].saveto + "/"
                              + xUtil.encrypt_str(filename, xkey);

                // An item is fetched when the force flag is 1, when the stored version is older,
                // or when the stored size differs from the listed filesize; the stored size is the
                // length of the data received last time.
                int force = PlayerPrefs.GetInt("RESOURCE_DATA_FORCE", 0);
                int dlv = PlayerPrefs.GetInt("DL_" + filename, 0);
                int sze = PlayerPrefs.GetInt("DL_SIZE_" + filename, 0);

                if (force == 1 || dlv < dlitems[ix].version || sze != dlitems[ix].filesize) {

                    if (!Directory.Exists(GetDocumentsPath() + "/" + dlitems[ix].saveto)) {
                        Directory.CreateDirectory(GetDocumentsPath() + "/" + dlitems[ix].saveto);
                    }

                    string pt = dlitems[ix].path;

                    // platform specific folder
                    if (dlitems[ix].type == dataType.DL_BUNDLE) {
                        if (Application.platform == RuntimePlatform.Android) {
                            pt = pt + "/a";
                        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                            pt = pt + "/i";
                        } else if (Application.platform == RuntimePlatform.WindowsEditor) {
                            pt = pt + "/a";
                        } else if (Application.platform == RuntimePlatform.OSXEditor) {
                            pt = pt + "/i";
                        }
                    }

                    try {
                        // Set before the coroutine starts so that the next call polls instead of
                        // starting a second request; the coroutine clears it again on error so the
                        // item is retried.
                        downloadInit = true;
                        top.StartCoroutine(InitFileDownloadWWW("/" + pt + "/"  + filename, saveto));

                    } catch(Exception e) {
                        HasError = true;
                        UnityEngine.Debug.Log("Exception " + e.Message + e.StackTrace);
                    }

                } else {

                    // Skipped items still add their listed size so that progress can reach 1.
                    dlItemIndex ++;
                    readTotal += dlitems[ix].filesize;

                }

            } else {

                try {
                    if (DownloadFileWWW()) {

                        string saveto = GetDocumentsPath() + "/"
                                      + dlitems[ix].saveto + "/"
                                      + xUtil.encrypt_str(dlitems[ix].name, xkey);

                        byte[] data = memStream.ToArray();

                        // Storage depends on the item: a parts list splits the data into several
                        // files, a name ending in .png in any case is scrambled whole, and
                        // anything else is written as received. A name shorter than four
                        // characters makes Substring throw, which the catch below handles.
                        if (dlitems[ix].parts != null && dlitems[ix].parts.Count > 0) {
                            BreakParts(data, GetDocumentsPath() + "/" + dlitems[ix].saveto +"/", dlitems[ix].parts);
                        } else if (dlitems[ix].name.Substring(dlitems[ix].name.Length-4, 4).ToLower().Equals(".png")) {
                            ScrambledEggs(saveto, data);
                        } else {
                            File.WriteAllBytes(saveto, data);
                        }
                        
                        // Version and size are recorded only after the write, so an interrupted
                        // save leaves the item due for download again.
                        PlayerPrefs.SetInt("DL_" + dlitems[ix].name, dlitems[ix].version);
                        PlayerPrefs.SetInt("DL_SIZE_" + dlitems[ix].name, data.Length);

                        // Dropping memStream and clearing downloadInit lets the next call start
                        // the following item.
                        memStream.Close();
                        memStream = null;
                        dlItemIndex ++;
                        downloadInit = false;
                    }

                } catch(Exception e) {
                    // dlItemIndex is left unchanged, so the same item is requested again on the
                    // next call.
                    downloadInit = false;
                    HasError = true;
                    UnityEngine.Debug.Log("Exception " + e.Message + e.StackTrace);
                }
            }
        }

        done = dlItemIndex >= dlItemTotal;
        return done;
    }

    /// <summary>
    /// Fetches over HTTPS. The host comes from Init and the port is not used. On error, isDoneWWW
    /// is not set; HasError is, and the item is fetched again once it is cleared.
    /// </summary>
    private static IEnumerator InitFileDownloadWWW(string filename, string saveto)
    {
        // Clearing isDoneWWW first keeps the polling branch from taking the previous item's
        // result.
        isDoneWWW = false;
        memStream = new MemoryStream();
        clientWWW = new WWW("https://" + host + filename);
        yield return clientWWW;

        if (clientWWW.error != null) {
            UnityEngine.Debug.Log(clientWWW.error);
            clientWWW.Dispose();
            downloadInit = false;
            HasError = true;
        } else {
            isDoneWWW = true;
        }
    }

    private static bool DownloadFileWWW()
    {
        if (isDoneWWW) {
            // Reached only on the first true poll for each item, because DownloadGameData moves to
            // the next item right after, so each body is copied and counted once.
            byte[] da = clientWWW.bytes;
            memStream.Write(da, 0, da.Length);
            memStream.Flush();
            clientWWW.Dispose();
            readTotal += da.Length;
        } else {

        }
        return isDoneWWW;
    }

    private static void InitFileDownload(string filename, string saveto)
    {
        string requeststr = "GET " + filename + " HTTP/1.1\r\n"
                          + "Host: " + host + "\r\n"
                          + "User-Agent: undefined\r\n"
                          + "Connection: close\r\n\r\n";

        client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
        client.Connect(host, port);

        networkStream = new NetworkStream(client);
        byte[] byRequest = System.Text.Encoding.Default.GetBytes(requeststr);
        networkStream.Write(byRequest, 0, byRequest.Length);

        BinaryReader br = new BinaryReader(networkStream, System.Text.Encoding.Default);
        string headers = string.Empty;
        string header;
        do {
            header = string.Empty;
            char h = '\0';
            while (true) {
                h = br.ReadChar();
                if (h == '\r')
                    break;
                header += h;
            }
            h = br.ReadChar();
            headers = headers + header + "\r\n";
        } while (header.Length > 0);

        Regex reg = new Regex(@"(?<=Content-Length:\s)\d+", RegexOptions.IgnoreCase);
        contentLength = uint.Parse(reg.Match(headers).Value);
        n = 0;
        read = 0;
        memStream = new MemoryStream();
    }

    private static bool DownloadFile()
    {
        bool done = false;

        byte[] buffer = new Byte[1024 * 256];

        if (n < contentLength) {
            if (networkStream.DataAvailable) {
                read = networkStream.Read(buffer, 0, buffer.Length);
                n += read;
                memStream.Write(buffer, 0, read);
                readTotal += read;
            }
        } else {
            memStream.Flush();
            client.Close();
            done = true;
        }
        return done;
    }

    /// <summary>
    /// Root for all downloaded files: the temporary cache on iPhone, persistent data on Android and
    /// Linux players, and fixed local folders on every other platform, editors included.
    /// </summary>
    public static string GetDocumentsPath()
    {
        string path = Application.dataPath + "/StreamingAssets";

        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            path = Application.temporaryCachePath;
        } else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.LinuxPlayer) {
            path = Application.persistentDataPath;
        } else if (Application.platform == RuntimePlatform.WindowsEditor) {
            path = "c:/work/appdata/YoseiX";
        } else {
            path = "/Users/developer/work/appdata/YoseiX";
        }

        return path;
    }

    /// <summary>
    /// Prefers the downloaded PNG, unscrambled and decoded into a texture whose 1x1 size LoadImage
    /// replaces, and otherwise falls back to Resources. With needsResourceReload on Android or
    /// iPhone, a missing file also sets the force flag, so the next DownloadGameData pass fetches
    /// every item again.
    /// </summary>
    public static Texture LoadTexture(string imagename, int anisoLevel = 1, bool needsResourceReload = false)
    {
        Texture2D tx = null;

        string path = GetCryptedFilename(GetDocumentsPath() + "/" + imagename + ".png");
        if (File.Exists(path)) {
            byte[] byteDat = UnScrambledEggs(path);
            tx = new Texture2D(1,1, TextureFormat.RGBA32, false);
            tx.LoadImage(byteDat);
            tx.anisoLevel = anisoLevel;
            tx.wrapMode = TextureWrapMode.Repeat;
        } else {

            if (needsResourceReload) {
                if (Application.platform == RuntimePlatform.Android || 
                    Application.platform == RuntimePlatform.IPhonePlayer) {

                    PlayerPrefs.SetInt("RESOURCE_DATA_VERSION", 0);
                    PlayerPrefs.SetInt("RESOURCE_DATA_FORCE", 1);
                }
            }

            tx = Resources.Load(imagename) as Texture2D;
        }
        return tx;
    }

    public static IEnumerator LoadAsset(string path, string assetBundleName, string assetName, Type type, Action onFinish)
    {
        // The cache entry is keyed by the encrypted URL and the fixed version 1, so a changed
        // bundle at the same path is served from the cache.
        WWW www = WWW.LoadFromCacheOrDownload(GetCryptedFilename(path + assetBundleName),1);
        yield return www;
        
        AssetBundle bundle = www.assetBundle;
        // On failure, onFinish still runs and loadedObject keeps its previous value.
        if (bundle == null) {
            www.Dispose();
            if (onFinish != null) {
                onFinish();
            }
            yield break;
        }
        AssetBundleRequest request = bundle.LoadAssetAsync(assetName,type);
        yield return request;

        if (request != null) {
            loadedObject = request.asset;
        }
        // Unload(false) frees the bundle but keeps the loaded asset usable.
        bundle.Unload(false);
        www.Dispose();
        
        if (onFinish != null) {
            onFinish();
        }
    }

    public static string LoadTextFile(string filename)
    {
        string text = string.Empty;

        string path = GetCryptedFilename(GetDocumentsPath() + "/" + filename);
        if (File.Exists(path)) {
            text = File.ReadAllText(path);
        }
        return text;
    }

    /// <summary>
    /// First of a three-call sequence: OpenAsset keeps the bundle in openBundle, SetAsset loads
    /// named assets from it into loadedObject, and CloseAsset unloads it. Each OpenAsset replaces
    /// openBundle, so CloseAsset belongs before the next one.
    /// </summary>
    public static IEnumerator OpenAsset(string path, string assetBundleName, Action onFinish)
    {
        WWW www = WWW.LoadFromCacheOrDownload(GetCryptedFilename(path + assetBundleName),1);
        yield return www;
        
        openBundle = www.assetBundle;

        www.Dispose();
        
        if (onFinish != null) {
            onFinish();
        }
    }

    public static IEnumerator SetAsset(string assetName, Type type, Action onFinish)
    {
        // Without an open bundle, the callback runs at once and loadedObject is left untouched.
        if (openBundle == null) {
            if (onFinish != null) {
                onFinish();
            }
            yield break;            
        }

        AssetBundleRequest request = openBundle.LoadAssetAsync(assetName,type);
        yield return request;

        if (request != null) {
            loadedObject = request.asset;
        }
        
        if (onFinish != null) {
            onFinish();
        }
    }

    public static void CloseAsset()
    {
        if (openBundle != null) {
            openBundle.Unload(false);
            openBundle = null;
        }
    }

    public static IEnumerator LoadAssets(string path, string assetBundleName, string[] assetNames, Type type, Action onFinish)
    {
        WWW www = WWW.LoadFromCacheOrDownload(GetCryptedFilename(path + assetBundleName),1);
        yield return www;
        
        AssetBundle bundle = www.assetBundle;
        // The list is replaced on every call, and assets that fail to load are skipped, so its
        // entries need not line up with assetNames.
        loadedObjectArray = new List<UnityEngine.Object>();
        if (bundle == null) {
            www.Dispose();
            if (onFinish != null) {
                onFinish();
            }
            yield break;
        }

        for (int i = 0; i < assetNames.Length; ++i) {
            AssetBundleRequest request = bundle.LoadAssetAsync(assetNames[i],type);
            yield return request;

            if (request != null && request.asset != null) {
                loadedObjectArray.Add(request.asset);
            }
        }
        
        bundle.Unload(false);
        www.Dispose();
        
        if (onFinish != null) {
            onFinish();
        }
    }

    public static void FixMaterials(GameObject go)
    {
        // Reassigns each material's shader with the one of the same name found at runtime; reading
        // r.materials gives the renderer its own material instances. Shaders that are not found
        // are left as they were.
        Renderer[] rends = go.GetComponentsInChildren<Renderer>(true);

        foreach (Renderer r in rends) {
            Material[] ms = r.materials;

            foreach (Material m in ms) {
                string shaderName = m.shader.name;
                Shader sd = Shader.Find(shaderName);
                if (sd != null) {
                    m.shader = sd;
                } else {
                }
            }
        }
    }

    /// <summary>
    /// Keeps every directory segment and passes only the last one through encrypt_str: a/b/c.png
    /// becomes a/b/ plus the encrypted c.png, and a leading slash survives as an empty first
    /// segment.
    /// </summary>
    public static string GetCryptedFilename(string path)
    {
        string[] toks = path.Split("/".ToCharArray());
        string fpath = string.Empty;
        for (int i = 0; i < toks.Length; ++i) {
            if (i == toks.Length-1) {
                fpath = fpath + xUtil.encrypt_str(toks[i], xkey);
            } else {
                fpath = fpath + toks[i] + "/";
            }
        }
        return fpath;
    }

    /// <summary>
    /// Cuts consecutive slices of the listed sizes and scrambles each into savDir. It stops at the
    /// first part that would run past the data, so with sizes 10 and 20 and 25 bytes only the first
    /// part is saved, and bytes after the last part are dropped.
    /// </summary>
    public static void BreakParts(byte[] byteDat, string savDir, List<downloadPartObject> parts)
    {
        int from = 0;
        for (int i = 0; i < parts.Count; ++ i) {
            if ((from + parts[i].filesize) > byteDat.Length) break;

            byte[] newdat = new byte[parts[i].filesize];
            Array.Copy(byteDat, from, newdat, 0, parts[i].filesize);
            ScrambledEggs(savDir + xUtil.encrypt_str(parts[i].name, xkey), newdat);

            from += parts[i].filesize;
        }
    }

    /// <summary>
    /// XORs at most the first 50 bytes in place with the repeating six-byte seed, so the caller's
    /// array is changed, then writes it; a 30-byte input is altered in full.
    /// </summary>
    public static void ScrambledEggs(string fpath, byte[] byteDat)
    {
        int SIZE = 50;
        if (byteDat.Length < SIZE) SIZE = byteDat.Length;

        byte[] seed = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
        int len = seed.Length;
        for (int i = 0; i < SIZE; ++i) {
            byteDat[i] = (byte)(byteDat[i] ^ seed[i % len]);
        }        

        File.WriteAllBytes(fpath, byteDat);
    }

    public static byte[] UnScrambledEggs(string fpath)
    {
        // Applies the same XOR to the same bytes, which reverses ScrambledEggs.
        byte[] byteDat = File.ReadAllBytes(fpath);

        int SIZE = 50;
        if (byteDat.Length < SIZE) SIZE = byteDat.Length;

        byte[] seed = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
        int len = seed.Length;
        for (int i = 0; i < SIZE; ++i) {
            byteDat[i] = (byte)(byteDat[i] ^ seed[i % len]);
        }        

        return byteDat;
    }
}
