/*
 * Seeded random source that caps runs of the same outcome for each tag. For each tag, RandomData
 * records the last outcome and the length of its run. When a new result would push that run past
 * the settings' maximum for positive or negative results in a row, the result is flipped.
 * GetRandom returns a bool whose probability the tag's settings may override. GetRandomCoin picks
 * a weighted QTE action, tracks its Success flag, and rerolls when a flip is needed. Both methods
 * share one generator, so the sequence depends on the seed and the order of calls.
 */
using Balance;
using static Balance.QTE;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;

public class RandomController {
    [UnityEngine.SerializeField]
    RandomSettings settings;
    [UnityEngine.SerializeField]
    System.Random random;
    [UnityEngine.SerializeField]
    Dictionary<RandomTag, RandomData> randomData;

    public RandomController( RandomSettings rs, int seed ) {
        this.settings = rs;
        this.random = new System.Random( seed );
        this.randomData = new Dictionary<RandomTag, RandomData>();
    }

    RandomData GetData( RandomTag tag ) {
        // Data for each tag is created on first use and kept for the controller's lifetime.
        if ( randomData.ContainsKey( tag ) ) {
            return randomData[tag];
        }
        var result = new RandomData();
        randomData.Add( tag, result );
        return result;
    }

    public bool GetRandom( RandomTag tag, float probability ) {
        var settings = this.settings.GetSetting( tag );
        var data = GetData( tag );
        // The result is true when the draw is at most the probability. With probability 0.3, a
        // draw of 0.25 gives true and 0.4 gives false.
        var coin = random.value() <= ( !settings.overrideProbability ? probability : settings.probability );
        if ( data.prevCoin != null && data.prevCoin.Value == coin ) {
            data.repeatCount++;
            // With maxPositiveInRow 2, the results true, true, true raise the count to 3, which is
            // more than 2, so the third result becomes false.
            if ( ( coin && data.repeatCount > settings.maxPositiveInRow ) || ( !coin && data.repeatCount > settings.maxNegativeInRow ) ) {
                if ( B.worldGeneration.Editor.logRandomController ) {
                    PointLog.i( "GetRandom for {0} coin:{1}; repeat:{2} maxPos:{3} maxNeg:{4}. Changed!", tag.name, coin, data.repeatCount, settings.maxPositiveInRow, settings.maxNegativeInRow );
                }
                coin = !coin;
            }
        }
        // A changed outcome, including a flipped one, starts a new run with a count of 1.
        if ( data.prevCoin == null || coin != data.prevCoin ) {
            data.prevCoin = coin;
            data.repeatCount = 1;
            PointLog.i( "GetRandom clear repeat count!" );
        }
        return coin;
    }

    public QTEButton.QTECoinAction.CoinAction GetRandomCoin( RandomTag tag, QTEButton.QTECoinAction.CoinAction[] Actions ) {
        var settings = this.settings.GetSetting( tag );
        var data = GetData( tag );
        var coin = Actions.RandomChoiceProbability( this.random );
        var successCoin = coin.Success;
        if ( data.prevCoin != null && data.prevCoin.Value == successCoin ) {
            data.repeatCount++;
            // The flip happens only when some action with the opposite Success has a positive
            // probability. Otherwise the run simply continues.
            if ( ( ( successCoin && data.repeatCount > settings.maxPositiveInRow ) || ( !successCoin && data.repeatCount > settings.maxNegativeInRow ) )
                && Actions.Any( a => a.Success != successCoin && a.Probability > 0 ) ) {
                successCoin = !successCoin;
                // Rerolls until an action with the forced success value comes up; the flip is only
                // made when some action has that value.
                while ( coin.Success != successCoin ) {
                    coin = Actions.RandomChoiceProbability( this.random );
                }
            }
        }
        // The run is reset whenever the returned action's Success differs from the last one.
        if ( data.prevCoin == null || successCoin != data.prevCoin ) {
            data.prevCoin = successCoin;
            data.repeatCount = 1;
        }
        return coin;
    }

    /// <summary>
    /// The state kept for each tag: the last outcome, which is null before the first call, and how
    /// many times in a row it has come up.
    /// </summary>
    class RandomData {
        public int repeatCount;
        public bool? prevCoin;
    }
}
