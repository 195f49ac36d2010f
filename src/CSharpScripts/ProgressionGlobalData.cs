/*
 * Holds the shared materials for event markers, groups and links, reached through the static
 * GetInstance. Awake, OnEnable and Start set the static, and OnDisable and OnDestroy clear it.
 * GetInstance therefore returns null while no instance is enabled, and callers must allow for
 * that.
 */
using UnityEngine;

public class ProgressionGlobalData : MonoBehaviour
{
	private static ProgressionGlobalData m_instance;
	
	public Material m_completionEventHidden;
	public Material m_completionEventLocked;
	public Material m_completionEventUnlocked;
	
	public Material m_completionGroupHidden;
	public Material m_completionGroupLocked;
	public Material m_completionGroupUnlocked;
	
	public Material m_linkHidden;
	public Material m_linkLocked;
	public Material m_linkUnlocked;
	
	public GameObject m_highlight;
	
	void Awake()
	{
		m_instance = this;

		Init();
	}

    void OnEnable()
    {
        m_instance = this;
    }
	
	void OnDisable()
    {
        m_instance = null;
    }

	void OnDestroy()
    {
        m_instance = null;
    }

	void Start()
	{
		m_instance = this;
		Init();
	}
	
	void Init()
	{
		// Resources.FindObjectsOfTypeAll also counts inactive objects and loaded prefab assets,
		// not only active scene objects.
		ProgressionGlobalData [] data = Resources.FindObjectsOfTypeAll<ProgressionGlobalData>();
		if (data.Length > 1)
		{
			// We have a problem so output an error.
			Debug.LogError("There is more than one ProgressionGlobalData component in the scene.\nPlease ensure there is only one otherwise results will be unpredictable.");
		}
	}
	
	
	void Update()
	{
	
	}
	
	public static ProgressionGlobalData GetInstance()
	{
		return m_instance;
	}
}
