/*
 * Holds an internal class whose Initialize method and both constructors have empty bodies and
 * carry NoInlining, so each stays a distinct call.
 */
using global::System;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.ExecutionService.Protection
{
	internal class ProtectionStub
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ProtectionStub()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static ProtectionStub()
		{
		}

		private static bool initialized;
	}
}
