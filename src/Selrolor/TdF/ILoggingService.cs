/*
 * Logs a message under a category and a priority, optionally with an exception; both enums start
 * with NONE.
 */
using System;
using UnityEngine;

namespace Selrolor.TdF
{
	public enum LoggingCategory
	{
		NONE,
		OTHER,
		SERVER,
		GAMEPLAY,
		IAP
	}

	public enum LoggingPiority
	{
		NONE,
		INFO,
		WARNING,
		ERROR
	}
	
	public interface ILoggingService
	{
		void Log(LoggingCategory category, LoggingPiority priority, string message, Exception ex = null);
	}
}
