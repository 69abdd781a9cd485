/*
 * Runs a cooldown in real time since startup, whose length depends on how many times the item has
 * been used. Settings, sorted by use count, map counts to cool times. UseItem counts a use,
 * GetSettingIndex picks a setting for that count, and StartCooldown stamps the start time. Update
 * then reports the time left each frame through the callbacks, which OnEnable wires to
 * countdownText, and ends the cooldown once that time drops below zero.
 */
using System;
using UnityEngine;

public class CoolDownController : MonoBehaviour
{
    [Serializable]
    public class CoolDownSetting : IComparable<CoolDownSetting>
    {
        [Tooltip("Number of times it has been used.")]
        public int useNumber;
        public float coolTime;

        /// <summary>
        /// Orders settings by useNumber; Start's Array.Sort relies on it so settings[0] and the
        /// last entry hold the lowest and highest counts.
        /// </summary>
        public int CompareTo(CoolDownSetting other)
        {
            return useNumber.CompareTo(other.useNumber);
        }
    }

    public enum BetweenSettingsMode
    {
        None,
        Average,
        WeightedAverage,
        Min,
        Max
    }

    public float cooldownTime
    {
        get
        {
            if (settingIndex < 0)
                return lastUseTime;

            // Blending applies only while cooling and when a next setting exists; otherwise the
            // chosen setting's own time is used.
            if (isCooling && settingIndex < settings.Length - 1)
            {
               switch (betweenSettings)
               {
                   case BetweenSettingsMode.None:
                   case BetweenSettingsMode.Min:
                   case BetweenSettingsMode.Max:
                       return lastUseTime + settings[settingIndex].coolTime;
                   case BetweenSettingsMode.Average:
                       // Average and WeightedAverage read settingIndex + 1, so they apply only when
                       // the chosen index is not the last entry.
                       return lastUseTime + (settings[settingIndex].coolTime + settings[settingIndex+1].coolTime) / 2;
                   case BetweenSettingsMode.WeightedAverage:
                       // The nearer setting weighs more. Example: settings at uses 2 (4 s) and 6
                       // (8 s), timesUsed 3: range 4, 4*(3/4) + 8*(1/4) = 5 s.
                       float range = settings[settingIndex+1].useNumber - settings[settingIndex].useNumber;
                       float operandA = (settings[settingIndex].coolTime) * ((settings[settingIndex+1].useNumber - timesUsed) / range);
                       float operandB = (settings[settingIndex+1].coolTime) * ((timesUsed - settings[settingIndex].useNumber) / range);
                       return lastUseTime + operandA + operandB;

               }
            }
            return lastUseTime + settings[settingIndex].coolTime;
        }
    }
    public float timeRemaining
    {
        // Uses realtimeSinceStartup, so changing Time.timeScale neither speeds up nor pauses the
        // cooldown.
        get { return cooldownTime - Time.realtimeSinceStartup; }
    }

    public CoolDownSetting[] settings;

    public BetweenSettingsMode betweenSettings;
    public bool effectPreSetting;
    public bool effectPostSetting;
    public FixedSizeTimerText countdownText;
    public Action<float> OnCooldownUpdate;
    public Action OnCooldownStart;
    public Action OnCooldownEnd;
    private int settingIndex;
    private int timesUsed;
    private float lastUseTime;
    private bool isCooling;

    private void OnEnable()
    {
        if (countdownText != null)
        {
            // Subscribed here and removed in OnDisable so re-enabling does not add duplicate
            // handlers.
            OnCooldownUpdate += countdownText.Display;
            OnCooldownStart += countdownText.Show;
            OnCooldownEnd += countdownText.Hide;
        }
    }

    private void OnDisable()
    {
        if (countdownText != null)
        {
            OnCooldownUpdate -= countdownText.Display;
            OnCooldownStart -= countdownText.Show;
            OnCooldownEnd -= countdownText.Hide;
        }
    }

    // Use this for initialization
    void Start()
    {
        Array.Sort(settings);
    }

    // Update is called once per frame
    void Update()
    {
        if (isCooling)
        {
            if (OnCooldownUpdate != null)
                OnCooldownUpdate(timeRemaining);

            // OnCooldownUpdate has already received the negative value this frame, and
            // OnCooldownEnd fires once because isCooling is cleared first.
            if (timeRemaining < 0)
            {
                isCooling = false;
                if (OnCooldownEnd != null)
                    OnCooldownEnd();
            }
        }
    }

    public void UseItem()
    {
        // The count is raised before the lookup, so the first use looks up useNumber 1.
        timesUsed++;
        StartCooldown();
    }

    public int GetSettingIndex(int useNumber)
    {
        int bot = settings[0].useNumber;
        int top = settings[settings.Length - 1].useNumber;

        // Below the first or above the last useNumber, -1 comes back unless the matching effect
        // flag clamps to that end.
        if (useNumber < bot)
        {
            if (effectPreSetting)
                return 0;
        }
        else if (useNumber > top)
        {
            if (effectPostSetting)
                return settings.Length - 1;
        }
        else
        {
            for (int i = 0; i < settings.Length; i++)
            {
                if (settings[i].useNumber == useNumber)
                    return i;

                if (settings[i].useNumber > useNumber && settings[i].useNumber < top)
                    top = i;
                else if (settings[i].useNumber < useNumber && settings[i].useNumber > bot)
                    bot = i;
            }
            // Between two settings, None has no case and falls through to -1, so no cooldown
            // starts.
            switch (betweenSettings)
            {
                case BetweenSettingsMode.Average:
                case BetweenSettingsMode.WeightedAverage:
                case BetweenSettingsMode.Min:
                    return bot;
                case BetweenSettingsMode.Max:
                    return top;
            }
        }
        return -1;
    }

    public void StartCooldown()
    {
        StartCooldown(GetSettingIndex(timesUsed));
    }

    public void StartCooldown(int cooldownSettingIndex)
    {
        // -1 from GetSettingIndex means no cooldown, and the callbacks do not fire.
        if (cooldownSettingIndex < 0)
            return;

        settingIndex = cooldownSettingIndex;
        // An index past the end starts a cooldown only when effectPostSetting is set, clamped to
        // the last setting.
        if (settingIndex >= settings.Length)
        {
            if (effectPostSetting)
                settingIndex = settings.Length - 1;
            else
                return;
        }

        lastUseTime = Time.realtimeSinceStartup;
        isCooling = true;
        if (OnCooldownStart != null)
            OnCooldownStart();
    }

}
