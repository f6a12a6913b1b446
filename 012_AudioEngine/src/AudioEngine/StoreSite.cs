/*
 * Holds an equalizer block made of four biquad bands, each a MemoryConverter with coefficients A
 * to D, plus one combined value in dataSignal. JoinDrive stores a band's coefficients without
 * sending them. CopyStore sets the combined value and sends it with all bands, while
 * IncreaseSelection also sends the input route and enable flag. RebuildCondition asks the DSP for
 * its coefficients and compares them with the local ones, and InsertDeployment runs it after the
 * route and enable checks.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace AudioEngine
{
	// Equalizer settings
	public sealed class StoreSite : DeviceAttribute, StreamTable, ToolboxDesigner
	{
		private const int NUM_BIQUADS = 4;

		public StoreSite(XmlFileFactory factory, int number)
			: base(factory,
				   number,
				   602,
                   4352
                  )
		{
		    // The four bands must exist before QuoteServer runs, because it resets each one by
		    // index.
		    for( int biquad = 0; biquad < NUM_BIQUADS; ++biquad)
		    {
		        pathList.Add( new MemoryConverter() );
		    }

            QuoteServer();
		}

		public int CloneTemplate
		{
			get {
				return NUM_BIQUADS;
			}
		}

		public override void QuoteServer()
		{
			propStoreSet = 0;
            enableFlag = false;

            for (int biquad = 0; biquad < NUM_BIQUADS; ++biquad)
            {
                pathList[biquad].SortPlugin();
            }
            // Initialised to default otherwise the EQ will set all coeffecients to zero
            // instead of the default unity configuration.
            dataSignal = 1;
		}

	    /// <summary>
	    /// Sends command 600: the header, input route and enable flag, then 16 coefficients band by
	    /// band in A, B, C, D order, then dataSignal as the 17th value after the flag.
	    /// </summary>
	    public override void IncreaseSelection()
	    {
	        lock (uriCache)
	        {
	            PageProvider command = PageProvider.ReplaceDeployment(600, 8192);

	            // Add header
	            command.ExtractPackage(ExtractTeltanex);

	            command.ExtractPackage(propStoreSet);
	            command.DeployAspect(enableFlag);

	            // Write all EQ params for all bands
	            foreach( MemoryConverter biquad in pathList )
	            {
	                command.SplitProject( biquad.A );
	                command.SplitProject( biquad.B );
	                command.SplitProject( biquad.C );
	                command.SplitProject( biquad.D );
	            }
	            command.SplitProject(dataSignal);

	            command.CloseEmulator();
	            sessionCache.QuoteDeployment(command, false);
	        }
	    }

		public override bool InsertDeployment()
		{
			bool ok = CopyPath( 603, "EQ input route", propStoreSet );
            ok = ok && OpenPackage(605, "EQ inState", enableFlag);
            ok = ok && RebuildCondition();

			return ok;
		}

	    public bool ListNetwork
		{
			set
			{
                lock (uriCache)
				{
					enableFlag = value;
					OrderTextFile(604, enableFlag);
				}
			}
		}


        /// <summary>
        /// band must be 0 to 3, or the list indexer throws ArgumentOutOfRangeException. The values
        /// reach the DSP only on the next CopyStore or IncreaseSelection, so a full update sets the
        /// bands first and then calls CopyStore.
        /// </summary>
        public void JoinDrive(int band, double a, double b, double c, double d, double e)
        {
            lock (uriCache)
            {
                pathList[band].A = a;
                pathList[band].B = b;
                pathList[band].C = c;
                pathList[band].D = d;
            }
        }

        public double CopyStore
        {
            set
            {
                lock (uriCache)
                {
                    dataSignal = value;
                    // Sending inside this lock stops a JoinDrive on another thread from changing a
                    // band partway through the message.
                    SendCoefficients();
                }
            }
        }

        /// <summary>
        /// Command 606 carries the same coefficient block as the full push but without the route or
        /// enable flag. It takes no lock itself, so callers must hold uriCache.
        /// </summary>
        private void SendCoefficients()
        {
            PageProvider command = PageProvider.ReplaceDeployment(606, 8192);
            
            command.ExtractPackage(ExtractTeltanex);

            // Write all EQ params for all bands
            foreach( MemoryConverter biquad in pathList )
            {
                command.SplitProject( biquad.A );
                command.SplitProject( biquad.B );
                command.SplitProject( biquad.C );
                command.SplitProject( biquad.D );
            }
            command.SplitProject(dataSignal);

            command.CloseEmulator();
            sessionCache.QuoteDeployment(command, false);
        }

        // Send and confirm receipt
        internal bool RebuildCondition()
        {
            // Command 607 carries only the block number. The reply is read in order: an int that
            // must echo that number, four doubles per band, then the combined value.
            PageProvider command = PageProvider.ReplaceDeployment(607, 8192);
            
            // Add header
            command.ExtractPackage(ExtractTeltanex);
            command.CloseEmulator();
            IconFactory response = sessionCache.ExtractToolbar(command, false);

            if (response == null)
            {
                return false;
            }
                
            // Read back corresponding get commands and verify that correct coeffs are 
            // contained in response. Just do a simple equality check.
            
            int count = response.DeployIcon();

            // A reply for another block fails at once; every exit after a reply arrives returns it
            // to the pool with UncheckEmulator.
            if (count != ExtractTeltanex)
            {
                Console.WriteLine("FAIL: check eq coeffs: Num=" + ExtractTeltanex + ", recNum=" + count);
                IconFactory.UncheckEmulator(response);
                return false;
            }

            for (int num = 0; num < pathList.Count; num++)
            {
                double recA = response.ConnectPlugin();
                double recB = response.ConnectPlugin();
                double recC = response.ConnectPlugin();
                double recD = response.ConnectPlugin();

                // Double.Equals needs an exact match, so any rounding on the device side fails the
                // check.
                if ( !recA.Equals(pathList[ num ].A)
                  || !recB.Equals(pathList[ num ].B)
                  || !recC.Equals(pathList[ num ].C)
                  || !recD.Equals(pathList[ num ].D) )
                {
                    Console.WriteLine("FAIL: check eq coeffs: Num=" + ExtractTeltanex + " BiquadNum=" + num + ", A=" + pathList[ num ].A + ", recA=" + recA + ", B=" + pathList[ num ].B +
                        ", recB=" + recB + ", C=" + pathList[ num ].C + ", recC=" + recC + ", D=" + pathList[ num ].D + ", recD=" + recD);
                    IconFactory.UncheckEmulator(response);
                    return false;
                }
            }

            double recCombinedE = response.ConnectPlugin();

            if( !recCombinedE.Equals(dataSignal))
            {
                Console.WriteLine("FAIL: check eq coeffs: Num=" + ExtractTeltanex + ", combinedE=" + dataSignal + ", recCombinedE=" + recCombinedE);
            }

            IconFactory.UncheckEmulator(response);
            return true;
        }

	    // New property values
        private bool enableFlag;
        private double dataSignal;
        private readonly List<MemoryConverter> pathList = new List<MemoryConverter>();
	}
}
