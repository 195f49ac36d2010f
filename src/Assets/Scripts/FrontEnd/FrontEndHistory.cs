using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// The menu history, kept across scenes.
// Places are tags:
//	"Root"	- scene FrontEnd at the single player page
//	"Q"		- quick race, first page (vehicle shell)
//	"O"		- options page
//	"T"		- scene Tournament
//	"N"		- scene FrontEnd entered at PersistentData.m_pageToEnter
//	anything else is the name of a front end page
public class FrontEndHistory : MonoBehaviour {
	public static FrontEndHistory	m_instance = null;

	List<string>					m_history = new List<string>();	// Places visited, where we are now last. Root is always first.
	string							m_pendingPage = null;				// Page to enter once the front end scene has started
	bool							m_frontEndStarted = false;

	public static void CreateFrontEndHistory() {
		if (m_instance == null) {
			GameObject go = new GameObject("FrontEndHistory");
			DontDestroyOnLoad(go);
			m_instance = go.AddComponent<FrontEndHistory>();
			m_instance.m_history.Add("Root");
		}

		// Called as the front end starts
		m_instance.m_frontEndStarted = true;
	}

	public static void LoadLevel_InGame(string sceneName) {
		SceneManager.LoadScene(sceneName);
	}

	public void FEHNext(string tag) {
		m_history.Add(tag);
		GoTo(tag);
	}

	public void FEHPrev() {
		if (m_history.Count > 1) {
			m_history.RemoveAt(m_history.Count - 1);
		}
		GoTo(m_history[m_history.Count - 1]);
	}

	public void JumpTo(string tag) {
		int index = m_history.LastIndexOf(tag);
		if (index >= 0) {
			// forget everything after the last visit
			m_history.RemoveRange(index + 1, m_history.Count - (index + 1));
		} else {
			m_history.Clear();
			m_history.Add("Root");
			m_history.Add(tag);
		}
		GoTo(tag);
	}

	void GoTo(string tag) {
		if (tag == "T") {
			LoadScene("Tournament");
			return;
		}

		if (tag == "N") {
			LoadScene("FrontEnd");
			return;
		}

		if (tag == "Root") {
			PersistentData.m_pageToEnter = FrontEndController.PageHop.None;
		}

		FrontEndController fe = GameObject.FindObjectOfType<FrontEndController>();
		if (fe != null) {
			EnterPage(fe, tag);
		} else {
			// Front end starts at Root, other pages are entered once it has started
			LoadScene("FrontEnd");
			if (tag != "Root") {
				m_pendingPage = tag;
			}
		}
	}

	void EnterPage(FrontEndController fe, string tag) {
		if (tag == "Root") {
			fe.SetMode(fe.m_pageSinglePlayer);
		} else if (tag == "Q") {
			fe.SetMode(fe.m_pageVehicle_Shell);
		} else if (tag == "O") {
			fe.SetMode(fe.m_pageOptions);
		} else {
			fe.SetMode(tag);
		}
	}

	void LoadScene(string sceneName) {
		m_pendingPage = null;
		m_frontEndStarted = false;
		SceneManager.LoadScene(sceneName);
	}

	void Update() {
		if (m_pendingPage != null && m_frontEndStarted) {
			FrontEndController fe = GameObject.FindObjectOfType<FrontEndController>();
			if (fe != null) {
				EnterPage(fe, m_pendingPage);
				m_pendingPage = null;
			}
		}
	}
}
