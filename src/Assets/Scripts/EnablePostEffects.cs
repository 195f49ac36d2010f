/*
 * Turns the BloomOptimized image effect on at startup only when the device passes a set of
 * hardware checks. Start assigns the result of IsFastEnough to the bloom component's enabled flag,
 * so the checks run once per object and nothing evaluates them again later.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class EnablePostEffects : MonoBehaviour
{
	BloomOptimized m_bloom;

	void Start()
	{
		// Needs a BloomOptimized on this same GameObject.
		m_bloom = GetComponent<BloomOptimized>();
		m_bloom.enabled = IsFastEnough();
	}
		
	bool IsFastEnough()
	{		
		// All the measured values are logged before any test, so the log shows the figures behind
		// the decision.
		string sysInfo = string.Empty;
		sysInfo += "CPU RAM              : " + SystemInfo.systemMemorySize +  "MB\n";
		sysInfo += "CPU Freq             : " + SystemInfo.processorFrequency +  "MHz\n";
		sysInfo += "GPU Vendor           : " + SystemInfo.graphicsDeviceVendor + "\n";
		sysInfo += "GPU RAM              : " + SystemInfo.graphicsMemorySize +  "MB\n";
		sysInfo += "GPU Shader Level     : " + SystemInfo.graphicsShaderLevel + "\n";
		sysInfo += "GPU Render Textures  : " + SystemInfo.supportsRenderTextures + "\n";
		sysInfo += "GPU Render Tex Count : " + SystemInfo.supportedRenderTargetCount + "\n";
		sysInfo += "GPU Image Effects    : " + SystemInfo.supportsImageEffects +  "\n";
		Debug.Log(sysInfo);

		// These settings ended up:
		// 1) fast enough for smooth gameplay and
		// 2) slow enough you can see a difference

		if(SystemInfo.processorFrequency < 1000)
		{		
			return false;
		}

		if(SystemInfo.graphicsShaderLevel < 40)
		{			
			return false;
		}

		if(SystemInfo.systemMemorySize < 512)
		{
			return false;
		}

		if(SystemInfo.graphicsMemorySize < 1024)
		{
			return false;
		}

		// The vendor test is an exact, case-sensitive string comparison, so any other spelling of
		// the vendor name passes this check.
		if(SystemInfo.graphicsDeviceVendor == "Qualcomm")
		{			
			return false;
		}

		if(!SystemInfo.supportsImageEffects)
		{			
			return false;
		}

		// Reached only when every check passes. For example, 2000 MHz, shader level 45, 2048 MB
		// RAM, 2048 MB GPU memory, a different vendor and image-effect support give true, while
		// 512 MB of GPU memory returns false at the fourth check.
		return true;
	}
}
