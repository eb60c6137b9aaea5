/*
 * Runs the app-wide start-up once. It turns off background running and multi-touch, picks a
 * quality tier and frame rate, then starts localization, Facebook and game-data loading. Awake
 * calls InitCheck, and the isInitialized flag turns any later call into a no-op, whether it comes
 * from Awake or from outside code. SetupQuality has its own flag, so it too runs its body only
 * once.
 */
using UnityEngine;
using TdF.Localization;
using Selrolor.TdF;

public class Controller : Singleton<Controller>
{
    protected Controller()
    {
        QualityHD = false;
        ShouldOptimizePerformance = true;
    }

    public bool QualityHD
    {
        get;
        private set;
    }

    private bool qualitySetup = false;
    public bool ShouldOptimizePerformance;

    #region Public functions
    // Use this for initialization
    void Awake()
    {
        InitCheck();
    }

    private bool isInitialized = false;
    public void InitCheck()
    {
        if (!isInitialized)
        {
            isInitialized = true;
            Application.runInBackground = false;
            Input.multiTouchEnabled = false;

            // Quality runs before the managers start, so any of them that read QualityHD or
            // ShouldOptimizePerformance see the measured values rather than the constructor
            // defaults.
            SetupQuality();
            LocalizationManager.Instance.LoadLocalLanguages();
            FacebookManager.Instance.Init();
            GameDataManager.Instance.Load();
        }
    }

    public void SetupQuality()
    {
        if (!qualitySetup)
        {
            qualitySetup = true;

            // HD is chosen when memory is at least 3000 MB. It is also chosen when the screen is
            // over 6.5 inches diagonal, taller than 810 pixels and denser than 250 dpi. A dpi
            // reported as 0 skips only the density test. E.g. 2048 MB, 7 inches, 1080 px high and
            // 320 dpi gives true.
            QualityHD = SystemInfo.systemMemorySize >= 3000 ||
                        (DeviceDiagonalSizeInInches() > 6.5f && Screen.height > 810 && (Screen.dpi > 0 ? (Screen.dpi > 250) : true));

            // Must follow the QualityHD assignment, because the Android check reads it.
            ShouldOptimizePerformance = CheckIfShouldOptimizePerformance();
        }
    }

    private bool CheckIfShouldOptimizePerformance()
    {
        bool optimizePerformance = false;
        if (Application.platform == RuntimePlatform.Android)
        {
            optimizePerformance = !QualityHD;
        }

        // Non-Android platforms always get 60 fps. Android gets 30 only when the device is not HD.
        Application.targetFrameRate = optimizePerformance ? 30 : 60;

        return optimizePerformance;
    }
    #endregion

    #region human readable quality info

    public static float DeviceDiagonalSizeInInches()
    {
        float screenWidth = Screen.width / Screen.dpi;
        float screenHeight = Screen.height / Screen.dpi;
        // Pythagoras on the width and height converted to inches. E.g. 1080x2340 at 400 dpi gives
        // 2.7 and 5.85, about 6.44 inches.
        return Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));
    }
    #endregion
}
