/*
 * When the battle ends, raises one stat of the saved head by a random bonus. It then returns to
 * the constructor scene with the saved parts list emptied and the head kept.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class PostBattleManager : MonoBehaviour
{
    [SerializeField] private BodyStatsAggregator statsAggregator;
    [SerializeField] private AssembledBodyData assembledBodyData;
    [SerializeField] private int bonusMin = 1;
    [SerializeField] private int bonusMax = 3;
    [SerializeField] private string constructorSceneName = "ConstructorScene";

    private System.Random rng = new System.Random();

    public void OnBattleEnd()
    {
        ApplyPostBattleBonus();
        ReturnToConstructor();
    }

    private void ApplyPostBattleBonus()
    {
        // Собираем все части с их статами
        var parts = statsAggregator.CurrentParts;
        if (parts.Count == 0) return;

        // Бонус одинаковый для всех статов
        int bonusValue = rng.Next(bonusMin, bonusMax + 1);

        // Собираем все ненулевые статы и один случайно выбранный
        var nonZeroActions = new List<System.Action<StatsBlock>>();

        // There is one entry per positive stat per part, so a stat that is positive on more parts
        // is likelier to be picked. For example, two parts with hp and one with attack give hp a
        // 2/3 chance.
        foreach (var part in parts.Values)
        {
            var s = part.Stats;
            if (s.hp > 0)
                nonZeroActions.Add(block => block.hp += bonusValue);
            if (s.attack > 0)
                nonZeroActions.Add(block => block.attack += bonusValue);
            if (s.defense > 0)
                nonZeroActions.Add(block => block.defense += bonusValue);
            if (s.speed > 0)
                nonZeroActions.Add(block => block.speed += bonusValue);
        }

        if (nonZeroActions.Count == 0) return;

        // Применяем к одному случайному стату головы
        var headStats = assembledBodyData.currentBuild.headStats;
        // The chosen action changes the StatsBlock held as headStats in the saved build; the
        // aggregator's total is not recalculated here.
        nonZeroActions[rng.Next(nonZeroActions.Count)](headStats);

        Debug.Log($"PostBattle: голова получила бонус +{bonusValue} к случайному стату");
    }

    private void ReturnToConstructor()
    {
        // The bonus is applied first, because clearing the parts here leaves only the head in the
        // build.
        assembledBodyData.currentBuild.parts.Clear();
        SceneManager.LoadScene(constructorSceneName);
    }
}
