using UnityEngine;

/// <summary>
/// Fires pooled hit effects at the target in rotation; each press reuses the next slot, so a slot
/// still in flight is pulled back and restarted.
/// </summary>
public class TestEffect : MonoBehaviour {

    //ダメージエフェクト
    public GameObject[] effect;

    //攻撃ターゲット
    public GameObject target;

    //エフェクトカウンター
    int ctr = 0;

	// Use this for initialization
	void Start () 
    {
        //エフェクトを非表示にしておく
        for(int i = 0; i < effect.Length; ++i)
            effect [i].SetActive (false);
	}

    //エフェクトを射出
    void DoShot()
    {
        //エフェクトオブジェクト
        GameObject obj = effect [ctr];

        //エフェクトの制御スクリプトを取得
        EffectSettings es = obj.GetComponent<EffectSettings> ();

        //移動先をセット
        es.Target = target;

        //ターゲット設定
        es.IsHomingMove = true;

        //ターゲットとの距離を距離を設定
        es.MoveDistance = Vector3.Distance (target.transform.position, this.transform.position);

        //エフェクトの位置をこのオブジェクトと同じにする
        obj.transform.position = this.transform.position;

        //ヒットエフェクト用スクリプトを引っ張ってくる(ライフタイムのリセット用)
        ProjectileCollisionBehaviourEx pcb = obj.transform.Find("Core").GetComponent<ProjectileCollisionBehaviourEx> ();

        //ライフタイムのリセット
        pcb.Refresh ();

        //エフェクト表示
        obj.SetActive (true);

        //次のエフェクトへ
        ctr = (ctr + 1) % effect.Length;
    }

	// Update is called once per frame
	void Update () 
    {
        // Test trigger only: pressing A fires one effect. An empty effect array makes the modulo
        // in DoShot divide by zero.
        if (Input.GetKeyDown(KeyCode.A))
            DoShot(); 
	}
}//class
