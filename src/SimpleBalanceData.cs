/*
 * Holds gameplay balance and camera zoom tuning values as public static fields rather than
 * constants. Any code can read and overwrite them at runtime, and a change is seen everywhere.
 */
using UnityEngine;

public static class SimpleBalanceData
{
    public static int HARDER_TO_RIDE_GROUP_QUANTITY = 5;
    public static float MAX_CYCLIST_SKILL_RATING = 300;
    public static float ENERGY_CONSUMATION_MODIFIER = 1.1f;
    public static int ENERGY_REGENERATION_MODIFIER_FLAT = 100;
    public static int ENERGY_REGENERATION_MODIFIER_LIGHT_ASC = 50;
    public static int ENERGY_REGENERATION_MODIFIER_HARD_ASC = 0;
    public static int ENERGY_REGENERATION_MODIFIER_LIGHT_DESC = 110;
    public static int ENERGY_REGENERATION_MODIFIER_HARD_DESC = 125;
    public static float LEADER_CANT_BE_STRONGER_THAN_TEAMMATES_MORE_THAN = 1.3f;
    public static float CAMERA_ZOOM_PERCENT = 0.5f;
    public static float CAMERA_ZOOM_IN_TIME = 0.8f;
    public static float CAMERA_ZOOM_OUT_TIME = 0.9f;
    public static float CAMERA_ZOOM_DELAY = 0.5f;
}
