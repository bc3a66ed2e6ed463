/*
 * Keeps the attacker and enemy units in two lists and passes battle-phase calls (placement,
 * scaling, start, display, per-frame Proc) on to each unit. Init must run before any member that
 * reads the lists, because it creates them and publishes the static instance; Destroy clears that
 * instance again. The side queries report whether a side has living units or living attack units.
 * GetUnitsWithin, GetTargetUnits and ScatterUnits pick units by side and position. LateUpdate uses
 * frame time to throttle three jobs: sorting living units by distance from the camera focus,
 * forwarding a capped number of queued sounds from the nearest units, and flagging when a unit
 * crosses the grid's horizontal midpoint.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnitManager
{
    public List<UnitObject> playerUnits;
    public List<UnitObject> enemyUnits;
    /// <summary>
    /// Holds the living units of both sides, sorted nearest-first to the camera focus, and sets
    /// which units' sounds are forwarded in LateUpdate.
    /// </summary>
    public List<UnitObject> unitCenterOrder;
    /// <summary>
    /// Once set, only Init clears it again.
    /// </summary>
    public bool CenterCrossed = false;
    /// <summary>
    /// Null until Init runs and again after Destroy.
    /// </summary>
    public static UnitManager instance = null;

    public void Init() {
        UnitObject.uobjid = 0;
        playerUnits = new List<UnitObject>();
        enemyUnits = new List<UnitObject>();
        unitCenterOrder = new List<UnitObject>();
        CenterCrossed = false;
        instance = this;
    }

    public void Destroy() {
        instance = null;
    }

    /// <summary>
    /// index must lie within the chosen side's list, or the List indexer throws; every side other
    /// than ATTACKER reads enemyUnits.
    /// </summary>
    public bool IsUnitAlive(int index, CHAR_SIDE side)
    {
        if (side == CHAR_SIDE.ATTACKER)
        {
            if (playerUnits[index].isAllDead) return false;
        }
        else
        {
            if (enemyUnits[index].isAllDead) return false;
        }
        return true;
    }

    /// <summary>
    /// An empty list, or one whose living units are all non-ATTACK, gives false.
    /// </summary>
    public bool IsOffenseAlive(CHAR_SIDE side)
    {
        if (side == CHAR_SIDE.ATTACKER)
        {
            foreach (UnitObject uo in playerUnits)
            {
                if (uo.isAllDead) continue;
                if (uo.attackType == OFFENSE_DEFENSE.ATTACK) return true;
            }
        }
        else
        {
            foreach (UnitObject uo in enemyUnits)
            {
                if (uo.isAllDead) continue;
                if (uo.attackType == OFFENSE_DEFENSE.ATTACK) return true;
            }
        }
        return false;
    }

    public bool IsAlive(CHAR_SIDE side)
    {
        if (side == CHAR_SIDE.ATTACKER)
        {
            foreach (UnitObject uo in playerUnits) { if (!uo.isAllDead) return true; }
        }
        else
        {
            foreach (UnitObject uo in enemyUnits) { if (!uo.isAllDead) return true; }
        }
        return false;
    }

    /// <summary>
    /// Every side other than ENEMY, NEUTRAL included, is stored in playerUnits.
    /// </summary>
    public void AddUnitObject(UnitObject uo, CHAR_SIDE side)
    {
        if (side == CHAR_SIDE.ENEMY)
        {
            enemyUnits.Add(uo);
        }
        else
        {
            playerUnits.Add(uo);
        }
    }

    /// <summary>
    /// Matches on UnitId, so only player units are compared; a null sel deselects every player
    /// unit, and enemy units are left untouched.
    /// </summary>
    public void SetSelectedObject(UnitObject sel)
    {
        foreach (UnitObject uo in playerUnits)
        {
            if (sel == null || sel.UnitId != uo.UnitId)
            {
                uo.SetSelected(false);
            }
            else
            {
                uo.SetSelected(true);
            }
        }
    }

    public void UpdateDisplayMode(int dm)
    {
        foreach (UnitObject uo in enemyUnits) uo.UpdateDisplayMode(dm);
        foreach (UnitObject uo in playerUnits) uo.UpdateDisplayMode(dm);
    }

    public void ResetPlaceTroops()
    {
        foreach (UnitObject uo in enemyUnits) uo.ResetPlaceTroops();
        foreach (UnitObject uo in playerUnits) uo.ResetPlaceTroops();
    }

    public void EndPlaceTroops()
    {
        foreach (UnitObject uo in enemyUnits) uo.EndPlaceTroops();
        foreach (UnitObject uo in playerUnits) uo.EndPlaceTroops();
    }

    public void EndSetTroops()
    {
        foreach (UnitObject uo in enemyUnits) uo.EndSetTroops();
        foreach (UnitObject uo in playerUnits) uo.EndSetTroops();
    }

    public void OnScaleChanged(float camht, bool donow = false)
    {
        foreach (UnitObject uo in playerUnits) uo.OnScaleChanged(camht, donow);
        foreach (UnitObject uo in enemyUnits) uo.OnScaleChanged(camht, donow);
    }

    public void OnScaleChangedSet(float camht)
    {
        foreach (UnitObject uo in playerUnits) uo.OnScaleChangedSet(camht);
        foreach (UnitObject uo in enemyUnits) uo.OnScaleChangedSet(camht);
    }

    public void StartGamePlay()
    {
        foreach (UnitObject uo in enemyUnits) uo.StartGame();
        foreach (UnitObject uo in playerUnits) uo.StartGame();
    }

    /// <summary>
    /// Only player units are revived.
    /// </summary>
    public void Revive()
    {
        foreach (UnitObject uo in playerUnits) uo.Revive();
    }

    /// <summary>
    /// NEUTRAL collects both sides, enemies first; distance is taken from each unit's centerObj,
    /// the bound is inclusive, and dead units are not filtered out.
    /// </summary>
    public List<UnitObject> GetUnitsWithin(Vector3 pt, float dist, CHAR_SIDE side)
    {
        List<UnitObject> list = new List<UnitObject>();
        if (side == CHAR_SIDE.ENEMY || side == CHAR_SIDE.NEUTRAL)
        {
            foreach (UnitObject uo in enemyUnits)
            {
                float d = Vector3.Distance(uo.centerObj.transform.position, pt);
                if (d <= dist) list.Add(uo);
            }
        }
        if (side == CHAR_SIDE.ATTACKER || side == CHAR_SIDE.NEUTRAL)
        {
            foreach (UnitObject uo in playerUnits)
            {
                float d = Vector3.Distance(uo.centerObj.transform.position, pt);
                if (d <= dist) list.Add(uo);
            }
        }
        return list;
    }

    /// <summary>
    /// Every side other than ENEMY makes playerUnits celebrate.
    /// </summary>
    public void Victory(CHAR_SIDE side)
    {
        if (side == CHAR_SIDE.ENEMY)
        {
            foreach (UnitObject uo in enemyUnits) uo.Victory();
        }
        else
        {
            foreach (UnitObject uo in playerUnits) uo.Victory();
        }
    }

    /// <summary>
    /// Returns the manager's own list rather than a new one, so changes made by a caller change the
    /// manager's state; ATTACKER and NEUTRAL both get enemyUnits.
    /// </summary>
    public List<UnitObject> GetTargetUnits(CHAR_SIDE side)
    {
        if (side == CHAR_SIDE.ENEMY)
        {
            return playerUnits;
        }
        return enemyUnits;
    }

    /// <summary>
    /// side is the side doing the scattering, so its opponents are checked. A unit qualifies when
    /// it is alive, in NORMAL status, not moving, and its center lies within 7 degrees of dir as
    /// seen from pos; for example, with dir along +x, a unit straight ahead (0 degrees) qualifies
    /// and one at 10 degrees does not.
    /// </summary>
    public void ScatterUnits(CHAR_SIDE side, Vector3 pos, Vector3 dir)
    {
        List<UnitObject> list = GetTargetUnits(side);
        for (int i = 0; i < list.Count; i++)
        {
            UnitObject uo = list[i];
            if (uo.isAllDead) continue;
            if (uo.status != UNIT_STATUS.NORMAL) continue;
            if (uo.mv_isMoving) continue;
            Vector3 cpos = uo.centerObj.transform.position - pos;
            cpos.Normalize();
            float a = Vector3.Angle(dir, cpos);
            if (a < 7f)
            {
                // The coroutine is started on the unit, because UnitManager is a plain class and
                // cannot host coroutines itself.
                uo.StartCoroutine(ScatterUnitDelayed(0.35f, uo));
            }
        }
    }

    public void SetAutoAttack(bool on)
    {
        foreach (UnitObject uo in playerUnits)
        {
            uo.SetAutoAttack(on);
        }
    }

    /// <summary>
    /// A nonzero state at the first check ends the coroutine with neither step; the state is
    /// checked again before the return to the grid, 3 seconds after the scatter.
    /// </summary>
    IEnumerator ScatterUnitDelayed(float seconds, UnitObject unit)
    {
        yield return new WaitForSeconds(seconds);
        if (unit.state == 0)
        {
            unit.Scatter();
        }
        else
        {
            yield break;
        }
        yield return new WaitForSeconds(3);
        if (unit.state == 0)
        {
            unit.MoveUnitsToGrid();
        }
    }

    public void UpdateDisplay()
    {
        foreach (UnitObject uo in enemyUnits) uo.UpdateDisplay();
        foreach (UnitObject uo in playerUnits) uo.UpdateDisplay();
    }

    private static float checkStatusesDelay = 0;
    public static float refreshCenter = 0;
    public static float playSEDelay = 0;
    public void LateUpdate() {
        float dt = Time.deltaTime;
        // Sorting and sound forwarding run only while the camera is below height 850; above that
        // height their timers keep counting down, so both jobs fire on the first frame back below
        // it.
        if (RTSCam3.instance.cam_height < 850)
        {
            if (refreshCenter < 0)
            {
                // This limits the rebuild to at most once every 3 seconds.
                refreshCenter = 3;
                Vector3 ccenter = RTSCam3.instance.FocusPoint;
                unitCenterOrder.Clear();
                foreach (UnitObject uo in playerUnits)
                {
                    if (!uo.isAllDead)
                    {
                        unitCenterOrder.Add(uo);
                    }
                }
                foreach (UnitObject uo in enemyUnits)
                {
                    if (!uo.isAllDead)
                    {
                        unitCenterOrder.Add(uo);
                    }
                }
                // The distance difference is truncated to int, so units whose distances differ by
                // less than 1 compare equal; for example, 10.4 against 10.9 gives (int)-0.5 = 0.
                unitCenterOrder.Sort(delegate(UnitObject x, UnitObject y) {
                    return (int)((x.centerObj.transform.position - ccenter).magnitude - (y.centerObj.transform.position - ccenter).magnitude);
                });
            }
            // Every 0.3 seconds, up to 5 sound requests in total are forwarded, taken nearest unit
            // first. SeFlush is still called on every unit in the order after the cap is reached.
            if (playSEDelay <= 0)
            {
                playSEDelay = 0.3f;
                int seindex = 0;
                foreach (UnitObject uo in unitCenterOrder)
                {
                    if (seindex < 5)
                    {
                        for (int i = 0; i < uo.SE_Requests.Count; i++)
                        {
                            csound.SeReq(uo.SE_Requests[i], uo.SE_Position[i], false);
                            seindex++;
                            if (seindex >= 5) break;
                        }
                    }

                    uo.SeFlush();
                }
            }
        }

        // The check runs every 0.3 seconds during PLAY until the flag is first set. Units with a
        // nonzero enRouteTime or HIDING status are skipped; for example, gridW 100 gives crossX
        // 50, so a player unit at x 50 or an enemy unit at x 49 sets the flag.
        if ((CenterCrossed == false) && (HomeMain.home.game_state == GAME_STATE.PLAY) && (checkStatusesDelay <= 0))
        {
            float crossX = GridManager.instance.gridW / 2f;
            foreach (UnitObject uo in playerUnits)
            {
                if ((uo.enRouteTime == 0) && (uo.status != UNIT_STATUS.HIDING))
                {
                    if (uo.centerObj.transform.position.x >= crossX) CenterCrossed = true;
                }
            }
            foreach (UnitObject uo in enemyUnits)
            {
                if ((uo.enRouteTime == 0) && (uo.status != UNIT_STATUS.HIDING))
                {
                    if (uo.centerObj.transform.position.x <= crossX) CenterCrossed = true;
                }
            }
            checkStatusesDelay = 0.3f;
        }
        // The timers count down every frame whatever branches ran, so they go negative and fire at
        // once on the next eligible frame.
        checkStatusesDelay -= dt;
        playSEDelay -= dt;
        refreshCenter -= dt;
    }

    /// <summary>
    /// Every call processes player units before enemy units.
    /// </summary>
    public void Proc()
    {
        foreach (UnitObject uo in playerUnits)
        {
            uo.Proc();
        }	
        foreach (UnitObject uo in enemyUnits)
        {
            uo.Proc();
        }
    }
}
