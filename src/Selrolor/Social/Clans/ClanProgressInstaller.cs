/*
 * InstallBindings is empty, so this installer adds no bindings to its context.
 */
using Selrolor;
using Selrolor.Authentication;
using Selrolor.Social.Clans;
using UnityEngine;
using Zenject;

namespace Selrolor.Social.Clans
{
public class ClanProgressInstaller : MonoInstaller<ClanProgressInstaller>
{
	public override void InstallBindings()
	{
	}
}
}
