/*
 * Great-circle and rhumb-line navigation helpers for GeoLocation points, plus angle utilities and
 * altitude-based ground-speed to airspeed conversions. Callers can project a point along a
 * bearing, measure horizontal or 3D separation in feet, get bearings in degrees (0..360) or
 * radians (0..2π), and get signed turn angles between headings. Degree inputs go through
 * DegreesToRadians or deg2rad and come back through RadiansToDegrees or ToBearing. The methods are
 * static and keep no state, so they can be called in any order.
 */
using System;

namespace ArduinoToMelbetraAAOBridge
{
	class GeoCalc 
	{

		/// <summary>
		/// Uses the spherical destination formula: it turns the distance into an angular distance,
		/// derives the end latitude with Asin, then adds an Atan2 longitude offset to the start
		/// longitude. The distance must be in the same unit as EarthRadius.
		/// </summary>
		public static GeoLocation FindPointAtDistanceFrom (GeoLocation startPoint, double initialBearingDegrees, double distanceMiles)
		{
			// Dividing the distance by this radius gives the angle in radians subtended at the
			// centre of the sphere.
			const double EarthRadius = 3440.0;
			double initialBearingRadians = DegreesToRadians (initialBearingDegrees);
			double distRatio = distanceMiles / EarthRadius;
			double distRatioSine = Math.Sin (distRatio);
			double distRatioCosine = Math.Cos (distRatio);

			double startLatRad = DegreesToRadians (startPoint.Latitude);
			double startLonRad = DegreesToRadians (startPoint.Longitude);

			double startLatCos = Math.Cos (startLatRad);
			double startLatSin = Math.Sin (startLatRad);
			// sin(lat2) = sin(lat1)·cos(d) + cos(lat1)·sin(d)·cos(bearing); with bearing 0 this
			// reduces to lat1 + d, a move due north.
			var endLatRads = Math.Asin ((startLatSin * distRatioCosine) + (startLatCos * distRatioSine * Math.Cos (initialBearingRadians)));
			// The Atan2 form stays well defined near the poles and for any bearing quadrant. The
			// longitude offset depends on the end latitude computed just above, so that line must
			// run first.
			var endLonRads = startLonRad + Math.Atan2 (
                                 Math.Sin (initialBearingRadians) * distRatioSine * startLatCos,
                                 distRatioCosine - startLatSin * Math.Sin (endLatRads));

            // Only the position changes. Every other flight field is copied from the start point,
            // but Icao, Description and OnRunway are not passed and stay unset in the new object.
            return new GeoLocation (RadiansToDegrees (endLatRads), RadiansToDegrees (endLonRads),
                startPoint.Altitude, startPoint.Pitch,
                startPoint.Bank, startPoint.Heading,
                startPoint.AirSpeed, startPoint.AltAGL, startPoint.OnGround,
                startPoint.VerticalSpeed, startPoint.GroundSpeed, startPoint.HoldShort);
		}

		/// <summary>
		/// Feet overload: it converts feet to the unit of the overload above by dividing by
		/// Settings.Definitions.NmInFeet, then shifts the altitude.
		/// </summary>
		public static GeoLocation FindPointAtDistanceFrom (GeoLocation startPoint, double initialBearingDegrees, double distanceFeet, double altitudeOffsetFeet)
		{
            GeoLocation g = FindPointAtDistanceFrom(startPoint, initialBearingDegrees, distanceFeet / Settings.Definitions.NmInFeet);
            // g is a new object from the call above, so startPoint's altitude is left as it was.
            g.Altitude += altitudeOffsetFeet;
            return g;
		}

		/// <summary>
		/// Divides ground speed by a piecewise-linear factor that rises with altitude in 5000 ft
		/// bands. For example, 7000 ft gives 1.09 + 0.02·2 = 1.13, so 300 kt GS returns about
		/// 265.5.
		/// </summary>
		public static double GetIasFromGsFactor (double groundSpeed, double altitudeFeet)
		{
			// The bands' bounds do not overlap, so at most one of the ifs below sets the factor.
			double factor = 1.0;

			// from GS to IAS factor
			// altitude based

			if (altitudeFeet <= 5000) {
				factor = 1.0 + 0.018 * (altitudeFeet / 1000.0);
			}
			if (altitudeFeet > 5000 && altitudeFeet <= 10000) {
				factor = 1.09 + 0.02 * ((altitudeFeet - 5000.0) / 1000.0);
			}
			if (altitudeFeet > 10000 && altitudeFeet <= 15000) {
				factor = 1.19 + 0.02 * ((altitudeFeet - 10000.0) / 1000.0);
			}
			if (altitudeFeet > 15000 && altitudeFeet <= 20000) {
				factor = 1.29 + 0.022 * ((altitudeFeet - 15000.0) / 1000.0);
			}
			if (altitudeFeet > 20000 && altitudeFeet <= 25000) {
				factor = 1.40 + 0.024 * ((altitudeFeet - 20000.0) / 1000.0);
			}
			if (altitudeFeet > 25000 && altitudeFeet <= 30000) {
				factor = 1.52 + 0.026 * ((altitudeFeet - 25000.0) / 1000.0);
			}
			if (altitudeFeet > 30000 && altitudeFeet <= 35000) {
				factor = 1.65 + 0.028 * ((altitudeFeet - 30000.0) / 1000.0);
			}
			if (altitudeFeet > 35000 && altitudeFeet <= 40000) {
				factor = 1.79 + 0.032 * ((altitudeFeet - 35000.0) / 1000.0);
			}
			if (altitudeFeet > 40000 && altitudeFeet <= 45000) {
				factor = 1.95 + 0.04 * ((altitudeFeet - 40000.0) / 1000.0);
			}
			if (altitudeFeet > 45000 && altitudeFeet <= 50000) {
				factor = 2.05 + 0.044 * ((altitudeFeet - 40000.0) / 1000.0);
			}

			return (groundSpeed / factor);
		}

		/// <summary>
		/// Same banding as GetIasFromGsFactor with a different table. For example, 7000 ft gives
		/// 1.08 + 0.018·2 = 1.116, so 300 GS returns about 268.8. Negative altitudes fall in the
		/// first band and give a factor below 1.
		/// </summary>
		public static double GetIasFromGsDefault (double groundSpeed, double altitudeFeet)
		{
			double factor = 1.0;

			// from GS to IAS factor
			// altitude based

			if (altitudeFeet <= 5000) {
				factor = 1.0 + 0.016 * (altitudeFeet / 1000.0);
			}
			if (altitudeFeet > 5000 && altitudeFeet <= 10000) {
				factor = 1.08 + 0.018 * ((altitudeFeet - 5000.0) / 1000.0);
			}
			if (altitudeFeet > 10000 && altitudeFeet <= 15000) {
				factor = 1.17 + 0.018 * ((altitudeFeet - 10000.0) / 1000.0);
			}
			if (altitudeFeet > 15000 && altitudeFeet <= 20000) {
				factor = 1.26 + 0.022 * ((altitudeFeet - 15000.0) / 1000.0);
			}
			if (altitudeFeet > 20000 && altitudeFeet <= 25000) {
				factor = 1.37 + 0.026 * ((altitudeFeet - 20000.0) / 1000.0);
			}
			if (altitudeFeet > 25000 && altitudeFeet <= 30000) {
				factor = 1.50 + 0.028 * ((altitudeFeet - 25000.0) / 1000.0);
			}
			if (altitudeFeet > 30000 && altitudeFeet <= 35000) {
				factor = 1.64 + 0.03 * ((altitudeFeet - 30000.0) / 1000.0);
			}
			if (altitudeFeet > 35000 && altitudeFeet <= 40000) {
				factor = 1.79 + 0.046 * ((altitudeFeet - 35000.0) / 1000.0);
			}
			if (altitudeFeet > 40000 && altitudeFeet <= 45000) {
				factor = 2.02 + 0.066 * ((altitudeFeet - 40000.0) / 1000.0);
			}
			if (altitudeFeet > 45000 && altitudeFeet <= 50000) {
				factor = 2.35 + 0.092 * ((altitudeFeet - 45000.0) / 1000.0);
			}
			
			return (groundSpeed / factor);
		}

		/// <summary>
		/// The factor is built up band by band: each band passed in full adds its whole alt_factor,
		/// the band that holds the altitude adds a share in proportion to how far into its 5000 ft
		/// the altitude lies, and the method returns at once. alt_factor grows after each band, so
		/// the slope steepens with height.
		/// </summary>
		public static double GetIasFromGsNew (double groundSpeed, double altitudeFeet)
		{
			double factor = 1.0;

			// from GS to IAS factor
			// altitude based

			double alt_factor = .10;
            // Trace at 12000 ft: this band adds 0.10 (factor 1.10, alt_factor 0.11), the next adds
            // 0.11 (1.21, alt_factor 0.12), and the 10000–15000 band adds 0.12/5·2 = 0.048
            // (1.258). So 300 GS returns about 238.5.
            if (altitudeFeet <= 5000) {
                factor += alt_factor / 5.0 * (altitudeFeet / 1000.0);
                return (groundSpeed / factor);
            }
            else
                factor += alt_factor;
            alt_factor += .01;

			if (altitudeFeet > 5000 && altitudeFeet <= 10000) {
                factor += alt_factor / 5.0 * ((altitudeFeet - 5000.0) / 1000.0);
                return (groundSpeed / factor);
			}
            else
                factor += alt_factor;
            alt_factor += .01;
			
			if (altitudeFeet > 10000 && altitudeFeet <= 15000) {
                factor += alt_factor / 5.0 * ((altitudeFeet - 10000.0) / 1000.0);
                return (groundSpeed / factor);
            }
            else
                factor += alt_factor;
            alt_factor += .02;
			
			if (altitudeFeet > 15000 && altitudeFeet <= 20000) {
                factor += alt_factor / 5.0 * ((altitudeFeet - 15000.0) / 1000.0);
                return (groundSpeed / factor);
            }
            else
                factor += alt_factor;
            alt_factor += .03;
			
			if (altitudeFeet > 20000 && altitudeFeet <= 25000) {
				factor += alt_factor / 5.0 * ((altitudeFeet - 20000.0) / 1000.0);
                return (groundSpeed / factor);
			}
            else
                factor += alt_factor;
            alt_factor += .04;
			
			if (altitudeFeet > 25000 && altitudeFeet <= 30000) {
                factor += alt_factor / 5.0 * ((altitudeFeet - 25000.0) / 1000.0);
                return (groundSpeed / factor);
            }
            else
                factor += alt_factor;
            alt_factor += .050;
			
			if (altitudeFeet > 30000 && altitudeFeet <= 35000) {
                factor += alt_factor / 5.0 * ((altitudeFeet - 30000.0) / 1000.0);
                return (groundSpeed / factor);
            }
            else
                factor += alt_factor;
            alt_factor += .07;
			
			if (altitudeFeet > 35000 && altitudeFeet <= 40000) {
                factor += alt_factor / 5.0 * ((altitudeFeet - 35000.0) / 1000.0);
                return (groundSpeed / factor);
            }
            else
                factor += alt_factor;
            alt_factor += .1;
			
			if (altitudeFeet > 40000 && altitudeFeet <= 45000) {
                factor += alt_factor / 5.0 * ((altitudeFeet - 40000.0) / 1000.0);
                return (groundSpeed / factor);
            }
            else
                factor += alt_factor;
            alt_factor += .15;
			
			if (altitudeFeet > 45000 && altitudeFeet <= 50000) {
                factor += alt_factor / 5.0 * ((altitudeFeet - 45000.0) / 1000.0);
			}			

			return (groundSpeed / factor);
		}

		
		/// <summary>
		/// Horizontal distance only; altitude is ignored.
		/// </summary>
		public static double distanceFeet (GeoLocation loc1, GeoLocation loc2)
		{
			return distanceFeet (loc1.Latitude, loc1.Longitude, loc2.Latitude, loc2.Longitude);
		}

		/// <summary>
		/// Treats the ground distance and the altitude difference as the legs of a right triangle.
		/// For example, 3000 ft apart on the ground and 4000 ft apart vertically gives 5000 ft.
		/// </summary>
		public static double absoluteDistanceFeet (GeoLocation loc1, GeoLocation loc2)
		{
			double latDiffFeet = distanceFeet (loc1.Latitude, loc1.Longitude, loc2.Latitude, loc2.Longitude);
			double altDiffFeet = Math.Abs (loc1.Altitude - loc2.Altitude);
			return Math.Sqrt (Math.Pow (latDiffFeet, 2) + Math.Pow (altDiffFeet, 2));
		}
		
		// lat1, lon1, lat2, lon2 are in decimal degrees
		public static double distanceFeet (double lat1, double lon1, double lat2, double lon2)
		{
			// Identical coordinates return 0 at once. Otherwise the cosine argument below can
			// round slightly above 1, and Math.Acos would return NaN.
			if((lat1 == lat2) && (lon1 == lon2))
				return 0;

			double sinLat1 = Math.Sin (DegreesToRadians (lat1));
			double cosLat1 = Math.Cos (DegreesToRadians (lat1));
			double sinLat2 = Math.Sin (DegreesToRadians (lat2));
			double cosLat2 = Math.Cos (DegreesToRadians (lat2));
			double lonDiff = lon1 - lon2;
			double cosLonDiff = Math.Cos (DegreesToRadians (lonDiff));
			
			// Spherical law of cosines. After Acos, the arc in degrees is multiplied by 60 and
			// then by 1.1515 and 5280 to give feet, so 1° of arc becomes 364,795.2 ft.
			double angle = Math.Acos (sinLat1 * sinLat2 + cosLat1 * cosLat2 * cosLonDiff); // arc - angular distance
			// in 1/60 th of degree, which is a nautical mile
			return RadiansToDegrees(angle) * 60.0 * 1.1515 * 5280.0;	// result is now in feet
		}

		public static double degreeBearing (GeoLocation loc1, GeoLocation loc2)
		{
			return degreeBearing (loc1.Latitude, loc1.Longitude, loc2.Latitude, loc2.Longitude);
		}
		
		// lat1, lon1, lat2, lon2 are in decimal degrees
		public static double degreeBearing (double lat1, double lon1, double lat2, double lon2)
		{
			// Rhumb-line (constant-heading) bearing from point 1 to point 2, rather than the
			// great-circle initial bearing that bearing() returns.
			double lonDiff = DegreesToRadians(lon2 - lon1);
			// Difference in Mercator-projected latitude, ln(tan(lat/2 + π/4)). This is the
			// north–south leg for the Atan2 below.
			double temp = Math.Log (Math.Tan (DegreesToRadians (lat2) / 2.0 + Math.PI / 4.0) / Math.Tan (DegreesToRadians (lat1) / 2.0 + Math.PI / 4.0));
			// Takes the shorter way across the ±180° meridian. For example, a longitude difference
			// of 350° becomes −10°.
			if (Math.Abs (lonDiff) > Math.PI) {
				
				if (lonDiff > 0) {
					lonDiff = -(2.0 * Math.PI - lonDiff);
				}
				else {
					lonDiff = (2.0 * Math.PI + lonDiff);
				}
			}
			return ToBearing(Math.Atan2 (lonDiff, temp));
		}
		
		/// <summary>
		/// Tells whether a bearing lies in the half-circle to the left of a heading (degrees,
		/// 0..360). For example, heading 90 with bearing 300 is left because 300 &gt; 270, and
		/// heading 270 with bearing 100 is left because 90 &lt; 100 &lt; 270.
		/// </summary>
		public static bool isLeft (double heading, double bearing)
		{
			if (heading <= 180) {
				if (bearing < heading) {
					return true;
				}
				else {
					// For headings at or below 180, the left half wraps past 0. The other boundary
					// is heading + 180, which is reached here as heading − 180 + 360.
					double temp = heading - 180;
					if (temp < 0) {
						temp += 360;
						if (bearing > temp) {
							return true;
						}
					}
				}
			}
			else {
				// For headings above 180, the left half is the plain interval (heading − 180,
				// heading).
				if (bearing < heading && bearing > (heading - 180)) {
					return true;
				}
			}
			return false;
		}
		
		public static double DegreesToRadians (double degrees)
		{
			return degrees * (Math.PI / 180);
		}
		
		public static double RadiansToDegrees (double radians)
		{
			return radians * (180 / Math.PI);
		}

		/// <summary>
		/// Atan2 returns values in −π..π. Adding 360 before the modulo keeps the result
		/// non-negative, so −90° becomes 270.
		/// </summary>
		public static double ToBearing (double radians)
		{
            // convert radians to degrees (as bearing: 0...360)
            return (RadiansToDegrees(radians) + 360.0) % 360.0;
        }

		/// <summary>
		/// Raw difference B − A, pulled back by one turn only when it goes past ±360. It is not
		/// reduced to the shortest turn: A = 10, B = 350 gives 340.
		/// </summary>
		public static double GetAngleBetween360 (double bearingA, double bearingB)
		{
			//What is the angle between the heading and the bearing?
			double num = bearingB - bearingA;
			if(num > 360.0)
				num -= 360.0;
			if(num < -360.0)
				num += 360.0;
			return num;
		}


		/// <summary>
		/// Signed shortest turn from A to B in degrees, within (−180, 180]; positive means
		/// clockwise. For example, A = 350, B = 10 gives 360 − 340 = 20, and A = 10, B = 350 gives
		/// 340 − 360 = −20. An exact 180 is returned as +180.
		/// </summary>
		public static double GetAngleBetween (double bearingA, double bearingB)
		{

			//Degrees
			//What is the angle between the heading and the bearing?
			double num = bearingB - bearingA;
			double abval = Math.Abs (num);

			if (abval <= 180.0) {
				if (abval == 180.0)
					return abval;
				else
					return num; // return a -+ num 
			} else if (bearingB > bearingA) {
				return abval - 360.0;
			} else {
				return 360.0 - abval;
						 }
		}

		/// <summary>
		/// Same logic as GetAngleBetween, with π and 2π in place of 180 and 360.
		/// </summary>
		public static double GetAngleBetweenRadians (double angleA, double angleB)
		{
			double num = angleB - angleA;
			double abval = Math.Abs (num);
			
			if (abval <= Math.PI) {
				if (abval == Math.PI)
					return abval;
				else
					return num; // return a -+ num 
			} else if (angleB > angleA) {
				return abval - (2 * Math.PI);
			} else {
				return (2 * Math.PI) - abval;
			}
		}

        /// <summary>
        /// Inputs in radians. Adding 2π before % matters because C#'s % keeps the sign of the
        /// dividend. For example, desired 0.1 and current 6.2 give (−6.1 + 2π) % 2π ≈ 0.183, a
        /// small right turn instead of a near-full circle.
        /// </summary>
        public static double heading_delta(double desired, double current)
        {
            //This is used to return signed continuous angular error between two headings. (Neg value is shortest way left)
            double x = (desired - current + 2 * Math.PI) % (2 * Math.PI);
            if (x > Math.PI)
                x = x - (2 * Math.PI);
            return x;
        }

		/// <summary>
		/// Initial great-circle bearing from point 1 to point 2. Atan2 gives −π..π, and adding 2π
		/// then taking % 2π maps it into 0..2π.
		/// </summary>
		public static double bearing (double lat1d, double lon1d, double lat2d, double lon2d)
		{
			//Angular direction in radians East of North required to reach lat2lon2 from lat1lon1. Great circle. Return 0...2pi
			double lat1 = deg2rad(lat1d);
			double lon1 = deg2rad(lon1d);
			double lat2 = deg2rad(lat2d);
			double lon2 = deg2rad(lon2d);
			return ((Math.Atan2(Math.Sin(lon2 - lon1) * Math.Cos(lat2), Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(lon2 - lon1))) + 2 * Math.PI) % (2 * Math.PI);
			
		}

		/// <summary>
		/// Same conversions as DegreesToRadians and RadiansToDegrees.
		/// </summary>
		public static double deg2rad(double deg)
		{
			return deg * (Math.PI / 180);
		}

		public static double rad2deg(double rad)
		{
			return (rad * (180 / Math.PI));
		}

		/// <summary>
		/// If the rhumb bearings from the target to the two points differ by more than 170°, the
		/// points lie on nearly opposite sides of the target, so the target is close to the segment
		/// between them.
		/// </summary>
		public static bool IsBetween (GeoLocation target, GeoLocation pointA, GeoLocation pointB)
		{
			//check if the destination is between the two points
			double aBear = GeoCalc.degreeBearing(target, pointA);
			double bBear = GeoCalc.degreeBearing(target, pointB);
			if (Math.Abs (GetAngleBetween (aBear, bBear)) > 170)
				return true;
			
			return false;
		}
	}
}
