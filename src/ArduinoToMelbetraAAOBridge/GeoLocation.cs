/*
 * Holds a position plus a snapshot of flight state (attitude, speeds, ground and hold-short flags,
 * and labels) as mutable properties. DistanceCompare orders such locations by horizontal distance
 * from a fixed reference point, through GeoCalc.distanceFeet, for use with sorting APIs that take
 * an IComparer.
 */
using System;
using System.Collections.Generic;

namespace ArduinoToMelbetraAAOBridge
{
    /// <summary>
    /// Altitude plays no part in the ordering. A null reference or element would fail when its
    /// coordinates are read.
    /// </summary>
    public class DistanceCompare : IComparer<GeoLocation>
    {
        GeoLocation refLoc;

        public DistanceCompare(GeoLocation refLoc)
        {
            this.refLoc = refLoc;
        }

        /// <summary>
        /// Negative when e1 is nearer to refLoc, zero when both are equally far, and positive
        /// otherwise.
        /// </summary>
        public int Compare(GeoLocation e1, GeoLocation e2)
        {
            double d1 = GeoCalc.distanceFeet(refLoc, e1);
            double d2 = GeoCalc.distanceFeet(refLoc, e2);
            return d1.CompareTo(d2);
        }
    }

	public class GeoLocation
	{
		public GeoLocation ()
		{
		}
		public GeoLocation (double lat, double lon)
		{
			this.Latitude = lat;
			this.Longitude = lon;
		}
		
		public GeoLocation (double lat, double lon, double alt)
		{
			this.Latitude = lat;
			this.Longitude = lon;
			this.Altitude = alt;
		}

		/// <summary>
		/// OnGround is a long, not a bool, so any integer flag value from the source is kept as it
		/// came.
		/// </summary>
		public GeoLocation (double lat, double lon, double alt, double pitch, double bank, double heading, double speed, double altAGL, long onGround, double verticalSpeed, double groundSpeed, bool holdShort)
		{
			this.Latitude = lat;
			this.Longitude = lon;
			this.Altitude = alt;
			this.Pitch = pitch;
			this.Bank = bank;
			this.Heading = heading;
			this.AirSpeed = speed;
			this.AltAGL = altAGL;
			this.OnGround = onGround;
			this.VerticalSpeed = verticalSpeed;
			this.GroundSpeed = groundSpeed;
			this.HoldShort = holdShort;
		}


        /// <summary>
        /// Copies every value the long constructor takes. Icao, Description and OnRunway are not
        /// copied and are left unset in the copy.
        /// </summary>
        public GeoLocation clone ()
		{
			return new GeoLocation (this.Latitude, this.Longitude, this.Altitude, this.Pitch, this.Bank, this.Heading, this.AirSpeed, this.AltAGL, this.OnGround, this.VerticalSpeed, this.GroundSpeed, this.HoldShort);
		}
		

		public double Latitude {get;set;}
		public double Longitude {get;set;}
		public double Altitude {get;set;}
		public double Pitch {get;set;}
		public double Bank {get;set;}
		public double Heading {get;set;}
		public double AirSpeed {get;set;}
		public double AltAGL {get;set;}
		public double VerticalSpeed {get;set;}
		public long OnGround {get;set;}
		public double GroundSpeed {get;set;}
		public string Icao {get;set;}
		public string Description {get;set;}
		public bool HoldShort {get;set;}
		public string OnRunway {get;set;}
	}
}
