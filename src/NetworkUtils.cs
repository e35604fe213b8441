/*
 * The coroutine gathers matching interfaces into a local list, yields one frame, then publishes
 * the list to the shared field and calls the callback. GetLogString reads that field, so it
 * reflects the last finished run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

// Checks this machine's own network state (interfaces that are up with a routable address); no remote address is called.
public class NetworkUtils
{
	private static List<string> m_interfacesUp = new List<string>();

	public static IEnumerator TestInternetConnectivity(Action<bool> callback)
	{
		List<string> interfacesUp = new List<string>();
		// Any exception keeps whatever was gathered before it; an empty list reports false.
		try
		{
			if (NetworkInterface.GetIsNetworkAvailable())
			{
				foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (networkInterface.OperationalStatus != OperationalStatus.Up || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					{
						continue;
					}

					foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
					{
						if (address.Address.AddressFamily == AddressFamily.InterNetwork || (address.Address.AddressFamily == AddressFamily.InterNetworkV6 && !address.Address.IsIPv6LinkLocal))
						{
							interfacesUp.Add(networkInterface.Name + " " + address.Address);
						}
					}
				}
			}
		}
		catch (Exception)
		{
		}

		yield return null;

		m_interfacesUp = interfacesUp;
		if (callback != null)
		{
			callback(interfacesUp.Count > 0);
		}
	}

	public static string GetLogString(bool testsSuccessful)
	{
		if (testsSuccessful)
		{
			return "Internet connectivity test passed, network up on: " + string.Join(", ", m_interfacesUp.ToArray());
		}
		return "Internet connectivity test failed: no network interface is up with a routable address";
	}
}
