/*
 * Defines five room reverb variants that differ only in the numbers and early-reflection mode they
 * hand to the ImageOptions base constructor; none adds fields or methods, so all behaviour lives
 * in the base class. Each constructor forwards the context and instance handle, then two leading
 * integers, seventeen TemplateHelper pairs and one ReverbHallERType value. In every class the
 * pairs come from one base number: the first argument of each pair is one above the second, and
 * the offsets run +3/+2, +5/+4, +7/+6, +11/+10, +37/+36, then +13/+12 up to +35/+34 in steps of
 * two.
 */
using DspIO;
using PRIRORA.NetworkTypes;
using PriroraNetworkTypes;

namespace AudioEngine
{
	public class DirectoryType : ImageOptions
	{
		/// <summary>
		/// The second argument sets the numbering block, here 6100, and every TemplateHelper pair
		/// is drawn from 6102 to 6137. Keep the pair order as it is, because the base receives the
		/// pairs by position and the +37/+36 pair sits fifth, out of numeric sequence.
		/// </summary>
		public DirectoryType( ContextDictionary context, int instanceHandle ) : base( context, instanceHandle,
			11904,
			6100,
			new TemplateHelper( 6103, 6102 ),
			new TemplateHelper( 6105, 6104 ),
			new TemplateHelper( 6107, 6106 ),
			new TemplateHelper( 6111, 6110 ),
			new TemplateHelper( 6137, 6136 ),
			new TemplateHelper( 6113, 6112 ),
			new TemplateHelper( 6115, 6114 ),
			new TemplateHelper( 6117, 6116 ),
			new TemplateHelper( 6119, 6118 ),
			new TemplateHelper( 6121, 6120 ),
			new TemplateHelper( 6123, 6122 ),
			new TemplateHelper( 6125, 6124 ),
			new TemplateHelper( 6127, 6126 ),
			new TemplateHelper( 6129, 6128 ),
			new TemplateHelper( 6131, 6130 ),
			new TemplateHelper( 6133, 6132 ),
			new TemplateHelper( 6135, 6134 ),
			ReverbHallERType.UNIQUE_ER_RANDOM_GAIN
			)
		{
		}
	}

	public class SymbolFactory : ImageOptions
	{
		/// <summary>
		/// Same layout as DirectoryType but on the 5900 block, and it selects UNIQUE_ER_TABLE_GAIN
		/// instead of UNIQUE_ER_RANDOM_GAIN.
		/// </summary>
		public SymbolFactory( ContextDictionary context, int instanceHandle ) : base( context, instanceHandle,
			11824,
			5900,
			new TemplateHelper( 5903, 5902 ),
			new TemplateHelper( 5905, 5904 ),
			new TemplateHelper( 5907, 5906 ),
			new TemplateHelper( 5911, 5910 ),
			new TemplateHelper( 5937, 5936 ),
			new TemplateHelper( 5913, 5912 ),
			new TemplateHelper( 5915, 5914 ),
			new TemplateHelper( 5917, 5916 ),
			new TemplateHelper( 5919, 5918 ),
			new TemplateHelper( 5921, 5920 ),
			new TemplateHelper( 5923, 5922 ),
			new TemplateHelper( 5925, 5924 ),
			new TemplateHelper( 5927, 5926 ),
			new TemplateHelper( 5929, 5928 ),
			new TemplateHelper( 5931, 5930 ),
			new TemplateHelper( 5933, 5932 ),
			new TemplateHelper( 5935, 5934 ),
			ReverbHallERType.UNIQUE_ER_TABLE_GAIN
			)
		{
		}
	}

	public class EmulatorLayout : ImageOptions
	{
		/// <summary>
		/// Uses the 3900 block with UNIQUE_ER_TABLE, the same mode as EmulatorInvoker, so these two
		/// classes differ only in their numbers.
		/// </summary>
		public EmulatorLayout( ContextDictionary context, int instanceHandle ) : base( context, instanceHandle,
			9648,
			3900,
			new TemplateHelper( 3903, 3902 ),
			new TemplateHelper( 3905, 3904 ),
			new TemplateHelper( 3907, 3906 ),
			new TemplateHelper( 3911, 3910 ),
			new TemplateHelper( 3937, 3936 ),
			new TemplateHelper( 3913, 3912 ),
			new TemplateHelper( 3915, 3914 ),
			new TemplateHelper( 3917, 3916 ),
			new TemplateHelper( 3919, 3918 ),
			new TemplateHelper( 3921, 3920 ),
			new TemplateHelper( 3923, 3922 ),
			new TemplateHelper( 3925, 3924 ),
			new TemplateHelper( 3927, 3926 ),
			new TemplateHelper( 3929, 3928 ),
			new TemplateHelper( 3931, 3930 ),
			new TemplateHelper( 3933, 3932 ),
			new TemplateHelper( 3935, 3934 ),
			ReverbHallERType.UNIQUE_ER_TABLE
			)
		{
		}
	}

	public class EmulatorInvoker : ImageOptions
	{
		/// <summary>
		/// 5700 block; apart from the numbers it matches EmulatorLayout exactly.
		/// </summary>
		public EmulatorInvoker( ContextDictionary context, int instanceHandle ) : base( context, instanceHandle,
			11744,
			5700,
			new TemplateHelper( 5703, 5702 ),
			new TemplateHelper( 5705, 5704 ),
			new TemplateHelper( 5707, 5706 ),
			new TemplateHelper( 5711, 5710 ),
			new TemplateHelper( 5737, 5736 ),
			new TemplateHelper( 5713, 5712 ),
			new TemplateHelper( 5715, 5714 ),
			new TemplateHelper( 5717, 5716 ),
			new TemplateHelper( 5719, 5718 ),
			new TemplateHelper( 5721, 5720 ),
			new TemplateHelper( 5723, 5722 ),
			new TemplateHelper( 5725, 5724 ),
			new TemplateHelper( 5727, 5726 ),
			new TemplateHelper( 5729, 5728 ),
			new TemplateHelper( 5731, 5730 ),
			new TemplateHelper( 5733, 5732 ),
			new TemplateHelper( 5735, 5734 ),
			ReverbHallERType.UNIQUE_ER_TABLE
			)
		{
		}
	}

	public class AspectDesigner : ImageOptions
	{
		/// <summary>
		/// 6000 block, and the only variant here that selects UNIQUE_ER_TABLE_RANDOM.
		/// </summary>
		public AspectDesigner( ContextDictionary context, int instanceHandle ) : base( context, instanceHandle,
			11856,
			6000,
			new TemplateHelper( 6003, 6002 ),
			new TemplateHelper( 6005, 6004 ),
			new TemplateHelper( 6007, 6006 ),
			new TemplateHelper( 6011, 6010 ),
			new TemplateHelper( 6037, 6036 ),
			new TemplateHelper( 6013, 6012 ),
			new TemplateHelper( 6015, 6014 ),
			new TemplateHelper( 6017, 6016 ),
			new TemplateHelper( 6019, 6018 ),
			new TemplateHelper( 6021, 6020 ),
			new TemplateHelper( 6023, 6022 ),
			new TemplateHelper( 6025, 6024 ),
			new TemplateHelper( 6027, 6026 ),
			new TemplateHelper( 6029, 6028 ),
			new TemplateHelper( 6031, 6030 ),
			new TemplateHelper( 6033, 6032 ),
			new TemplateHelper( 6035, 6034 ),
			ReverbHallERType.UNIQUE_ER_TABLE_RANDOM
			)
		{
		}
	}
}
