/*
 * Holds a pair of functions for one input/output crosspoint of a TextFileInfo block: a
 * PartitionDictionary read as ConnectNode and a VectorResolver read as ChangeCommand. Both are
 * built with names derived from the input and output indices and registered with the parent block.
 * The decode flag, set through UncheckAssembly, decides whether both assigners are valid and which
 * legends they display.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class OptionsInfo
	{
		readonly TextFileInfo mediaFactory;
		readonly int monoDeriveChild;
		readonly int textSession;
		readonly PartitionDictionary sourceSquare;
		readonly VectorResolver rangeState;
		/// <summary>
		/// This starts false, so the constructor's refresh leaves both assigners invalid until
		/// UncheckAssembly is set to true.
		/// </summary>
		bool decode;

		/// <summary>
		/// Both assigner functions must be DisableableAssignerFunction, or the casts throw
		/// InvalidCastException. Validity and legends are set together, so the two functions always
		/// agree with decode.
		/// </summary>
		void UpdateCurrentAssignerLegends()
		{
			((DisableableAssignerFunction)sourceSquare.GenericAssignerFunction).SetValidity(decode);
			((DisableableAssignerFunction)rangeState.GenericAssignerFunction).SetValidity(decode);
			// When valid, each function shows its own legends. When not valid, both show the
			// shared TextFileInfo.previousKeywords legends.
			if (decode)
			{
				sourceSquare.GenericAssignerFunction.ReplaceLegends(PartitionDictionary.firstUrl, true);
				rangeState.GenericAssignerFunction.ReplaceLegends(rangeState.DefaultLegends, true);
			}
			else
			{
				sourceSquare.GenericAssignerFunction.ReplaceLegends(TextFileInfo.previousKeywords, true);
				rangeState.GenericAssignerFunction.ReplaceLegends(TextFileInfo.previousKeywords, true);
			}
		}

		public TextFileInfo ParentBlock => mediaFactory;

		public int InputIndex => textSession;
		public int OutputIndex => monoDeriveChild;

		public bool ConnectNode => sourceSquare.CurrentBoolValue.BoolValue;

		public double ChangeCommand => rangeState.CurrentRealValue.RealValue;

		public bool UncheckAssembly
		{
			get => decode;
			// This only refreshes when the value changes, so setting the same value again does no
			// assigner work.
			set
			{
				if (decode != value)
				{
					decode = value;
					UpdateCurrentAssignerLegends();
				}
			}
		}

		/// <summary>
		/// The seed argument becomes InputIndex and writeContext becomes OutputIndex.
		/// </summary>
		public OptionsInfo(string valueReference, AssignerRegularity dataValidator, int urlAdd, int seed, int writeContext, TextFileInfo optionsPath)
		{
			mediaFactory = optionsPath;
			// Both indices must be assigned before the names below are built, because InputIndex
			// and OutputIndex read these fields.
			monoDeriveChild = writeContext;
			textSession = seed;
			// With valueReference "Mix", seed 2 and writeContext 5, the two names are
			// "Mix.XP.2.5.In" and "Mix.XP.2.5.Gain".
			optionsPath.StoreFunction(sourceSquare = new PartitionDictionary(valueReference + ".XP." + InputIndex + "." + OutputIndex + ".In", dataValidator, urlAdd, 0, this));
			optionsPath.StoreFunction(rangeState = new VectorResolver(valueReference + ".XP." + InputIndex + "." + OutputIndex + ".Gain", dataValidator, urlAdd, 0, this));
			// This applies the initial false state, which leaves both functions invalid with the
			// shared legends.
			UpdateCurrentAssignerLegends();
		}
	}
}
