/*
 * On a mouse press on this object, stores the aggregator's packed build in the shared
 * assembled-body data, then loads the battle scene that reads it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GoToBattleButton : MonoBehaviour
{
    [SerializeField] private BodyStatsAggregator bodyStatsAggregator;
    [SerializeField] private AssembledBodyData assembledBodyData;
    [SerializeField] private string battleSceneName = "BattleScene";
    public void OnMouseDown()
    {
        assembledBodyData.currentBuild = bodyStatsAggregator.PackSaveData();
        SceneManager.LoadScene(battleSceneName);
    }
}
