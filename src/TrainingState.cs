/*
 * Describes one cyclist training upgrade built from an ItemUpgrade, with its timing and a speed-up
 * price that falls as the remaining time shrinks. The price curve uses static factors that
 * SetSpeedUpFactors must set before prices are read.
 */
using System;
using Selrolor.Playlive.Entities;
using UnityEngine;

public class TrainingState
{
    public TrainingState(ItemUpgrade item, int cyclistId, int targetLevel)
    {
        UpgradedItem = item;
        // Without an item, the id is "1", the price factor is 1 and the training runs for 30
        // seconds from now.
        TrainingId = item != null ? item.Id : "1";
        CyclistId = cyclistId;
        TargetLevel = targetLevel;
        SpeedUpPriceFactor = item != null ? item.UpgradePrice.BaseSpeedupPrice["C_HARD"] : 1;
        StartTime = item != null ? item.StartDate : ServerTime.Now;
        EndTime = item != null ? item.EndDate : ServerTime.Now + new TimeSpan(0, 0, 30);
    }

    public ItemUpgrade UpgradedItem { get; private set; }
    public String TrainingId { get; private set; }
    public int CyclistId { get; private set; }
    public int TargetLevel { get; private set; }
    public UInt32 SpeedUpPriceFactor { get; private set; }
    public DateTime StartTime { get; private set; }
    public DateTime EndTime { get; private set; }
    public int TotalTimeInSeconds { get { return (int)EndTime.Subtract(StartTime).TotalSeconds; } }
    public int RemainingTimeInSeconds { get { return Math.Max((int)EndTime.Subtract(ServerTime.Now).TotalSeconds, 0); } }

    public int CurrentSpeedUpPrice
    {
        get
        {
            int remainingSeconds = RemainingTimeInSeconds;
            // Computes floor(A × seconds^B + C) times the item's factor, rounded: with A 0.5, B 1,
            // C 2, 100 seconds left and factor 3, the price is 52 × 3 = 156.
            return Mathf.RoundToInt(Mathf.FloorToInt(speedUpFactorA * Mathf.Pow(remainingSeconds, speedUpFactorB) + speedUpFactorC) * SpeedUpPriceFactor);
        }
    }
    
    public static void SetSpeedUpFactors(float A, float B, float C)
    {
        speedUpFactorA = A;
        speedUpFactorB = B;
        speedUpFactorC = C;
    }

    private static float speedUpFactorA;

    private static float speedUpFactorB;

    private static float speedUpFactorC;

    public Price GetCurrentSpeedUpPrice()
    {
        Price speedUpPrice = new Price();
        // Uses the same currency key that the constructor reads the price factor from.
        speedUpPrice.Add("C_HARD", (uint)CurrentSpeedUpPrice);

        return speedUpPrice;
    }
}
