/*
 * Shows a random tip panel that is kept across scene loads as a single instance. Init registers
 * the first object and destroys any later one. The static ShowHint and MoveHint do nothing until
 * an instance is registered.
 */
using UnityEngine;

public class UIHints : MonoBehaviour {
	public static UIHints inst = null;
	public static string[] hints = new string[]{
		"砦の強化:砦の各設備を増強していくとバトルを有利に進めることができます。",
		"バトル:プリーストと楽士はサポート部隊です。攻撃せずに味方の部隊を支援します。",
		"バトル:背面攻撃をすると相手の部隊の防御力と攻撃力が低下します。",
		"バトル:空を飛ぶ部隊を攻撃するには、遠隔攻撃をできる部隊が必要です。",
		"バトル:森に部隊を隠して待ち伏せすることができます。",
		"部隊:部隊のアイコンを長押しすると詳細を見ることができます。",
		"部隊:ミューズはバトルには参加できませんが、強化合成に有効です。",
		"ギルド:ギルドに参加すると同じギルドのメンバーから援軍を受けられます。",
		"砦:兵舎を建てたり強化することでコストの最大値を増やすことができます",
		"部隊:同じ部隊編成でも配置を替えることでバトルをより有利に運ぶことができます",
		"バトル:背後からの攻撃でより多くのダメージを与えることができます",
		"バトル:投石機はレベルを上げることで命中率がUPします",
		"バトル:マルチプレイモードで勝利して金と鉱石を効率的に獲得しましょう。"
	};

	public shadowText hintText;
	public shadowText hintTitle;

	// Use this for initialization
	public void Init () {
		if(inst == null){
			inst = this;
			DontDestroyOnLoad(this.gameObject);
		}else{
			Destroy(this.gameObject);
			return;
		}
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Clears inst only when the registered instance itself is destroyed, so destroying a
	/// duplicate leaves the surviving object registered.
	/// </summary>
	void OnDestroy(){
		if(inst == this) inst = null;
	}

	public void _ShowHint(bool isShow, float x=0){
		if(isShow){
			this.gameObject.SetActive(true);
			// Random.Range with ints excludes the upper bound, so any entry can be picked. The
			// entry is split at the colon into a title before it and text after it.
			string tmp = hints[Random.Range(0, hints.Length)];
			string[] c = tmp.Split(":".ToCharArray());
			hintTitle.SetText(c[0]);
			hintText.SetText(xUtil.ResolveTextSize(c[1], 20, 5, true, false, false));

			// The panel sits at y -140 and z -1905, and only x varies; MoveHint uses the same
			// values.
			this.gameObject.transform.localPosition = new Vector3(x, -140, -1905);
		}else{
			this.gameObject.SetActive(false);
		}
	}

	public static void MoveHint(float x){
		if(inst != null){
			inst.gameObject.transform.localPosition = new Vector3(x, -140, -1905);
		}
	}

	public static void ShowHint(bool isShow, float x=0){
		if(inst != null){
			inst._ShowHint(isShow, x);
		}
	}
}
