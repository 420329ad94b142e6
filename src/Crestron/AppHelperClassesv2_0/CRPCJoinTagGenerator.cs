/*
 * Hands out the lowest free number from 0 to 255 from static state shared by every caller. The
 * static constructor marks each slot free with -1, and GetNewTag scans for the first free slot
 * under the mutex, marks it taken and returns it.
 */
using System;

using Crestron.SimplSharp;

namespace Crestron.AppHelperClassesv2_0
{
    public class CRPCJoinTagGenerator
    {
        const int NUM_TAGS = 256;
        const int TIMEOUT_IN_MS = 10000;

        static int[] usedTags;
        static CMutex lockGenerator;

        static CRPCJoinTagGenerator()
        {
            usedTags = new int[NUM_TAGS];
            lockGenerator = new CMutex();

            for (int i = 0; i < NUM_TAGS; i++)
            {
                usedTags[i] = -1;
            }
        }

        public static int GetNewTag()
        {
            // Waits up to 10 seconds for the lock and throws on timeout rather than scanning
            // unlocked; the lock was not taken, so it is not released.
            if (!lockGenerator.WaitForMutex(TIMEOUT_IN_MS))
                throw new Exception ("CRPCJoinTagGenerator: Could not get lock");

            try
            {
                int tag = -1;

                for (int i = 0; i < NUM_TAGS; i++)
                {
                    if (usedTags[i] == -1)
                    {
                        tag = i;
                        // Any value other than -1 marks the slot taken; for example, after 0 and 1
                        // are handed out, the next call returns 2.
                        usedTags[i] = i;
                        break;
                    }
                }

                if (tag == -1)
                {
                    throw new Exception("CRPCJoinTagGenerator: Could not find an empty tag");
                }

                return tag;
            }
            finally
            {
                lockGenerator.ReleaseMutex();
            }
        }


    }
}
