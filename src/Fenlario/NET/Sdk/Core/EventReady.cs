/*
 * Carries the connector's version string, which VersionChecker parses from the first instance
 * received.
 */
using System;
using Fenlario.NET.Sdk.Core.Types;


#pragma warning disable 1591


namespace Fenlario.NET.Sdk.Core
{
    public class EventReady
    {
        public string Version {get; internal set;}
        public bool FenlarioDirectInstalled {get; internal set;}
    }
   
}
