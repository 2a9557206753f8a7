/*
 * Plays background music on one looping source and sound effects on a fixed pool of sources, all
 * added to the manager's own GameObject when the surviving instance wakes. Clips are looked up by
 * asset name in dictionaries filled from the inspector arrays, and named groups hold clip arrays
 * for random picks. Each effect-playing method draws a source from the same pool lookup. It
 * returns that source's position in the pool as an id that StopSFX accepts, or -1 on any failure.
 * Lookups rely on Initialize having run, since the dictionaries and sources are created there.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Inspector-editable named set of clips; PlayRandomSFXFromGroup picks one of its clips uniformly
/// and plays it without consulting the effect dictionary.
/// </summary>
[System.Serializable]
public class AudioGroup
{
    public string groupName;
    public AudioClip[] clips;
}

/// <summary>
/// A clip paired with its relative chance in PlayWeightedRandomSFX; the chance is its weight
/// divided by the sum of weights of entries whose clip is set.
/// </summary>
[System.Serializable]
public class WeightedAudioClip
{
    public AudioClip clip;
    public float weight = 1.0f;
}

public class AudioManager : MonoBehaviour
{
    private static AudioManager _instance;

    [Header("音频源设置")]
    [SerializeField] private int maxAudioSources = 10;
    [SerializeField] private float defaultVolume = 1.0f;

    [Header("音频资源")]
    [SerializeField] private AudioClip[] bgmClips;
    [SerializeField] private AudioClip[] sfxClips;

    [Header("音频组配置")]
    [SerializeField] private AudioGroup[] audioGroups;

    private AudioSource bgmSource;
    /// <summary>
    /// Pool order does not change after Initialize, so an index returned by a play call keeps
    /// naming the same source.
    /// </summary>
    private List<AudioSource> sfxSources;
    /// <summary>
    /// Keyed by clip name; when two clips share a name, the later one in the array or a later
    /// AddAudioClip replaces the earlier.
    /// </summary>
    private Dictionary<string, AudioClip> bgmDictionary;
    private Dictionary<string, AudioClip> sfxDictionary;
    private Dictionary<string, AudioGroup> audioGroupDictionary;
    /// <summary>
    /// Multipliers kept in 0..1 by the setters; the play methods multiply their volume argument by
    /// these.
    /// </summary>
    private float bgmVolume = 1.0f;
    private float sfxVolume = 1.0f;
    private System.Random random;

    /// <summary>
    /// Falls back to a search of the loaded scene and, failing that, a new GameObject whose added
    /// component runs Awake and so Initialize.
    /// </summary>
    public static AudioManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<AudioManager>();
                if (_instance == null)
                {
                    GameObject go = new GameObject("AudioManager");
                    _instance = go.AddComponent<AudioManager>();
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        // Only the first manager initializes and survives scene loads; later copies destroy
        // themselves. The getter may already have stored this manager before its Awake ran.
        if (_instance == null || _instance == this)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            Initialize();
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        // Clearing the reference lets the next Instance access find or create a replacement
        // instead of returning a destroyed object.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    void Initialize()
    {
        random = new System.Random();
        // The music source is kept outside sfxSources, so GetAvailableAudioSource never hands it
        // to an effect.
        bgmSource = gameObject.AddComponent<AudioSource>();
        bgmSource.loop = true;
        bgmSource.playOnAwake = false;
        bgmSource.volume = defaultVolume;

        sfxSources = new List<AudioSource>();
        for (int i = 0; i < maxAudioSources; i++)
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.volume = defaultVolume;
            sfxSources.Add(source);
        }

        InitializeAudioDictionaries();
        InitializeAudioGroups();
    }

    void InitializeAudioDictionaries()
    {
        bgmDictionary = new Dictionary<string, AudioClip>();
        sfxDictionary = new Dictionary<string, AudioClip>();

        foreach (AudioClip clip in bgmClips)
        {
            if (clip != null)
            {
                bgmDictionary[clip.name] = clip;
            }
        }

        foreach (AudioClip clip in sfxClips)
        {
            if (clip != null)
            {
                sfxDictionary[clip.name] = clip;
            }
        }
    }

    void InitializeAudioGroups()
    {
        audioGroupDictionary = new Dictionary<string, AudioGroup>();
        
        foreach (AudioGroup group in audioGroups)
        {
            // Groups without a name are not registered and cannot be played by name; a repeated
            // name keeps the last group.
            if (group != null && !string.IsNullOrEmpty(group.groupName))
            {
                audioGroupDictionary[group.groupName] = group;
            }
        }
    }

    public void PlayBGM(string bgmName, bool loop = true, float volume = 1.0f)
    {
        // If the requested track is already playing, the call returns without touching loop or
        // volume; otherwise the track restarts from its beginning. Volume example: volume 0.5 with
        // bgmVolume 0.8 gives 0.4.
        if (bgmDictionary.TryGetValue(bgmName, out AudioClip clip))
        {
            if (bgmSource.clip == clip && bgmSource.isPlaying)
                return;

            bgmSource.Stop();
            bgmSource.clip = clip;
            bgmSource.loop = loop;
            bgmSource.volume = volume * bgmVolume;
            bgmSource.Play();
        }
        else
        {
            Debug.LogWarning("BGM未找到: " + bgmName);
        }
    }

    public void StopBGM()
    {
        bgmSource.Stop();
    }

    public void PauseBGM()
    {
        bgmSource.Pause();
    }

    public void ResumeBGM()
    {
        bgmSource.UnPause();
    }

    /// <summary>
    /// Chooses by isPlaying alone, so a track that was stopped rather than paused also takes the
    /// resume branch.
    /// </summary>
    public void ToggleBGM()
    {
        if (bgmSource.isPlaying)
        {
            PauseBGM();
        }
        else
        {
            ResumeBGM();
        }
    }

    public int PlaySFX(string sfxName, bool loop = false, float volume = 1.0f)
    {
        // The returned id is the source's pool index; it names this clip only while the source
        // keeps it, since the source is handed out again once idle or near its end.
        if (sfxDictionary.TryGetValue(sfxName, out AudioClip clip))
        {
            AudioSource availableSource = GetAvailableAudioSource();
            if (availableSource != null)
            {
                availableSource.clip = clip;
                availableSource.loop = loop;
                availableSource.volume = volume * sfxVolume;
                availableSource.Play();
                return sfxSources.IndexOf(availableSource);
            }
            else
            {
                Debug.LogWarning("没有可用的音频源播放音效");
                return -1;
            }
        }
        else
        {
            Debug.LogWarning("音效未找到: " + sfxName);
            return -1;
        }
    }

    public int PlayRandomSFX(string[] sfxNames, bool loop = false, float volume = 1.0f)
    {
        if (sfxNames == null || sfxNames.Length == 0)
        {
            Debug.LogWarning("音效名称数组为空");
            return -1;
        }

        // Next excludes its upper bound, so each index from 0 to Length - 1 has equal odds; an
        // unknown name is reported by PlaySFX.
        int randomIndex = random.Next(0, sfxNames.Length);
        string selectedSFX = sfxNames[randomIndex];
        return PlaySFX(selectedSFX, loop, volume);
    }

    public int PlayRandomSFXFromGroup(string groupName, bool loop = false, float volume = 1.0f)
    {
        if (audioGroupDictionary.TryGetValue(groupName, out AudioGroup group))
        {
            if (group.clips == null || group.clips.Length == 0)
            {
                Debug.LogWarning("音频组 '" + groupName + "' 中没有音效");
                return -1;
            }

            // Uniform pick across the group's clips, played directly, so group clips need not
            // appear in sfxClips.
            int randomIndex = random.Next(0, group.clips.Length);
            AudioClip selectedClip = group.clips[randomIndex];
            AudioSource availableSource = GetAvailableAudioSource();
            
            if (availableSource != null)
            {
                availableSource.clip = selectedClip;
                availableSource.loop = loop;
                availableSource.volume = volume * sfxVolume;
                availableSource.Play();
                return sfxSources.IndexOf(availableSource);
            }
            else
            {
                Debug.LogWarning("没有可用的音频源播放音效");
                return -1;
            }
        }
        else
        {
            Debug.LogWarning("音频组未找到: " + groupName);
            return -1;
        }
    }

    public int PlayWeightedRandomSFX(WeightedAudioClip[] weightedClips, bool loop = false, float volume = 1.0f)
    {
        if (weightedClips == null || weightedClips.Length == 0)
        {
            Debug.LogWarning("权重音效数组为空");
            return -1;
        }

        // Entries with no clip add nothing here and are skipped in the selection pass too, so both
        // passes work from the same total.
        float totalWeight = 0f;
        foreach (var weightedClip in weightedClips)
        {
            if (weightedClip.clip != null)
            {
                totalWeight += weightedClip.weight;
            }
        }

        if (totalWeight <= 0f)
        {
            Debug.LogWarning("总权重为0或负数");
            return -1;
        }

        // Example: weights 1 and 3 give a total of 4; a draw of 2.5 passes the first entry
        // (running sum 1) and stops at the second (running sum 4), so the second clip wins about
        // three times in four.
        float randomValue = (float)random.NextDouble() * totalWeight;
        float cumulativeWeight = 0f;
        AudioClip selectedClip = null;

        foreach (var weightedClip in weightedClips)
        {
            if (weightedClip.clip != null)
            {
                cumulativeWeight += weightedClip.weight;
                if (randomValue <= cumulativeWeight)
                {
                    selectedClip = weightedClip.clip;
                    break;
                }
            }
        }

        if (selectedClip != null)
        {
            AudioSource availableSource = GetAvailableAudioSource();
            if (availableSource != null)
            {
                availableSource.clip = selectedClip;
                availableSource.loop = loop;
                availableSource.volume = volume * sfxVolume;
                availableSource.Play();
                return sfxSources.IndexOf(availableSource);
            }
            else
            {
                Debug.LogWarning("没有可用的音频源播放音效");
                return -1;
            }
        }
        else
        {
            Debug.LogWarning("未选中任何音效");
            return -1;
        }
    }

    /// <summary>
    /// Ids outside the pool, such as the -1 failure value, are ignored.
    /// </summary>
    public void StopSFX(int sfxId)
    {
        if (sfxId >= 0 && sfxId < sfxSources.Count)
        {
            sfxSources[sfxId].Stop();
        }
    }

    public void StopAllSFX()
    {
        foreach (AudioSource source in sfxSources)
        {
            source.Stop();
        }
    }

    public void PauseAllSFX()
    {
        foreach (AudioSource source in sfxSources)
        {
            if (source.isPlaying)
            {
                source.Pause();
            }
        }
    }

    public void ResumeAllSFX()
    {
        foreach (AudioSource source in sfxSources)
        {
            source.UnPause();
        }
    }

    /// <summary>
    /// Clamp01 maps 1.5 to 1 and -0.2 to 0. The music source is set to bgmVolume itself, dropping
    /// any volume factor passed to PlayBGM until the next PlayBGM.
    /// </summary>
    public void SetBGMVolume(float volume)
    {
        bgmVolume = Mathf.Clamp01(volume);
        bgmSource.volume = bgmVolume;
    }

    /// <summary>
    /// Writes the clamped value straight onto every pooled source, so a per-call volume factor from
    /// a play method is replaced by sfxVolume alone until that source plays again.
    /// </summary>
    public void SetSFXVolume(float volume)
    {
        sfxVolume = Mathf.Clamp01(volume);
        foreach (AudioSource source in sfxSources)
        {
            source.volume = sfxVolume;
        }
    }

    /// <summary>
    /// Sets both channels to the same value; there is no separate master multiplier.
    /// </summary>
    public void SetMasterVolume(float volume)
    {
        SetBGMVolume(volume);
        SetSFXVolume(volume);
    }

    /// <summary>
    /// Prefers the first idle source in pool order. If all are busy it takes the first one within
    /// 0.1 seconds of its clip's end, cutting that clip short: a 2.0 s clip at time 1.95 is reused
    /// since 1.95 &gt;= 1.9. Returns null when neither pass finds one.
    /// </summary>
    AudioSource GetAvailableAudioSource()
    {
        foreach (AudioSource source in sfxSources)
        {
            if (!source.isPlaying)
            {
                return source;
            }
        }

        foreach (AudioSource source in sfxSources)
        {
            if (source.time >= source.clip.length - 0.1f)
            {
                return source;
            }
        }

        return null;
    }

    /// <summary>
    /// These checks also see clips and groups added later through AddAudioClip and AddAudioGroup.
    /// </summary>
    public bool HasSFX(string sfxName)
    {
        return sfxDictionary.ContainsKey(sfxName);
    }

    public bool HasBGM(string bgmName)
    {
        return bgmDictionary.ContainsKey(bgmName);
    }

    public bool HasAudioGroup(string groupName)
    {
        return audioGroupDictionary.ContainsKey(groupName);
    }

    /// <summary>
    /// Registers by clip.name, replacing any clip already stored under that name in the chosen
    /// dictionary.
    /// </summary>
    public void AddAudioClip(AudioClip clip, bool isBGM = false)
    {
        if (clip == null)
            return;

        if (isBGM)
        {
            bgmDictionary[clip.name] = clip;
        }
        else
        {
            sfxDictionary[clip.name] = clip;
        }
    }

    public void AddAudioGroup(AudioGroup group)
    {
        if (group != null && !string.IsNullOrEmpty(group.groupName))
        {
            audioGroupDictionary[group.groupName] = group;
        }
    }
}
