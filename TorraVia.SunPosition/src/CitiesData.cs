/*
 * Builds a fixed table of named places, each with an hour offset, a latitude and a longitude, and
 * serves it by position or by exact name. The constructor fills the table by calling Add once per
 * entry. Add packs the four values into a CityInformation struct and stores it in the inner list
 * that CollectionBase supplies. Every read goes through the integer indexer, which unboxes the
 * stored struct, so callers always receive a copy. GetAllCityNames walks that indexer to list
 * names in insertion order, and the string indexer scans the same positions for an exact name, so
 * names taken from GetAllCityNames are ones that will match.
 */
using System.Collections.Generic;

namespace TorraVia.SunPosition
{
	/// <summary>
	/// Contains a list for known cities. To get the data from this list you can do the following:
	/// 
	/// CitiesData MyCitiesData = new CitiesData();
	/// string[] CityNames = MyCitiesData.GetAllCityNames();
	/// CitiesData.CityInformation Vancouver = MyCitiesData["Vancouver, Canada"];
	/// </summary>
	public class CitiesData: System.Collections.CollectionBase
	{
		/// <summary>
		/// Stores the data for each city
		/// </summary>
		public struct CityInformation
		{
			/// <summary>
			/// Full display label used as the lookup key. The string indexer compares it with ==,
			/// which is ordinal and case-sensitive, so "london, uk" does not find "London, UK".
			/// </summary>
			public string		Name;
			/// <summary>
			/// Offset in hours, with fractions allowed for half-hour zones, e.g. 5.5 for the Indian
			/// entries and -4.5 for the Venezuelan ones. The value is stored as given and is never
			/// checked or normalized.
			/// </summary>
			public double		TimeZoneOffset;
			/// <summary>
			/// Decimal degrees with north positive, e.g. -33.86 for Sydney in the southern
			/// hemisphere. Nothing limits it to -90..90.
			/// </summary>
			public double		Latitude;
			/// <summary>
			/// Decimal degrees with east positive, so places west of Greenwich are negative, e.g.
			/// -0.13 for London and -123.12 for Vancouver. It is not range-checked.
			/// </summary>
			public double		Longitude;
		}

		/// <summary>
		/// Constructor that initializes the list of cities
		/// </summary>
		public CitiesData()
		{
			#region City List

			// Entries are appended in this order and get indexes from 0 upward. This first entry,
			// at index 0, is also what the string indexer hands back for any name it cannot find.
			// Because CityInformation is a value type, each Add boxes a separate copy into the
			// list.
			Add( "Aachen, Germany", 1, 50.78, 6.08 );
			Add( "Aberdeen, UK", 0, 57.15, -2.1 );
			Add( "Abidjan, Nigeria", 0, 5.34, -4.03 );
			Add( "Abu Dhabi, UAE", 4, 24.46, 54.39 );
			Add( "Acapulco, Mexico", -6, 16.86, -99.88 );
			Add( "Accra, Ghana", 0, 5.54, -0.21 );
			Add( "Ad-Dammam, Saudi Arabia", 3, 26.28, 50.2 );
			Add( "Adana, Turkey", 2, 37, 35.32 );
			Add( "Addis Ababa, Ethiopia", 3, 9.02, 38.75 );
			// Example of a fractional offset: 9.5 means nine and a half hours ahead, so a time
			// derived from this entry shifts by 9 h 30 min rather than a whole number of hours.
			Add( "Adelaide, Australia", 9.5, -34.93, 138.6 );
			Add( "Agra, India", 5.5, 27.19, 78.02 );
			Add( "Aguascalientes, Mexico", -6, 22.02, -102.36);
			Add( "Ahmedabad, India", 5.5, 23.03, 72.59 );
			Add( "Ahwaz, Iran", 3.5, 31.32, 48.67 );
			Add( "Aleppo, Syria", 2, 36.22, 37.17 );
			Add( "Alexandria, Egypt", 2, 31.23, 29.96 );
			Add( "Algiers, Algeria", 1, 36.78, 3.06 );
			Add( "Aligarh, India", 5.5, 27.88, 78.08 );
			Add( "Allahabad, India", 5.5, 25.45, 81.85 );
			Add( "Almaty, Kazakhstan", 6, 43.28, 76.9 );
			Add( "Amman, Jordan", 2, 31.95, 35.93 );
			Add( "Amravati, India", 5.5, 20.93, 77.76 );
			Add( "Amritsar, India", 5.5, 31.62, 74.88 );
			Add( "Amsterdam, Netherlands", 1, 52.38, 4.89 );
			Add( "Ankang, China", 8, 32.68, 109.02 );
			Add( "Ankara, Turkey", 2, 39.94, 32.85 );
			Add( "Anqiu, China", 8, 36.36, 119.12 );
			Add( "Anshan, China", 8, 41.12, 122.98 );
			Add( "Antananarivo, Madagascar", 3, -18.92, 47.52 );
			Add( "Antwerp, Belgium", 1, 51.22, 4.4 );
			Add( "Anyang, China", 8, 36.1, 114.33 );
			Add( "Arequipa, Peru", -5, -16.4, -71.54 );
			Add( "Asansol, India", 5.5, 23.69, 86.97 );
			Add( "Ashford, UK", 0, 51.15, 0.87 );
			Add( "Asmara, Eritrea", 3, 15.33, 38.93 );
			Add( "Astana, Kazakhstan", 6, 51.18, 71.43 );
			Add( "Asuncion, Paraguay", -4, -25.3, -57.64 );
			Add( "Athens, Greece", 2, 37.97, 23.72 );
			Add( "Atlanta, USA", -5, 33.75, -84.38 );
			// 12 is the most positive offset in this table, shared only by the New Zealand
			// entries.
			Add( "Auckland, New Zealand", 12, -36.84, 174.76 );
			Add( "Aurangabad, Maharashtra, India", 5.5, 19.88, 75.32 );
			Add( "Austin, TX, USA", -6, 30.27, -97.74 );
			Add( "Baghdad, Iraq", 3, 33.32, 44.39 );
			Add( "Baku, Azerbaijan", 4, 40.37, 49.85 );
			Add( "Baltimore, MD, USA", -5, 39.28, -76.62 );
			Add( "Bamako, Mali", 0, 12.65, -8 );
			Add( "Bandar Lampung, Indonesia", 7, -5.45, 105.27 );
			Add( "Bandung, Indonesia", 7, -6.91, 107.61 );
			Add( "Bangalore, India", 5.5, 12.97, 77.58 );
			Add( "Bangkok, Thailand", 7, 13.75, 100.5 );
			Add( "Bangui, Central African Republic", 1, 4.37, 18.58 );
			Add( "Baoding, China", 8, 38.85, 115.48 );
			Add( "Baoshan, Yunnan, China", 8, 25.12, 99.17 );
			Add( "Baotou, China", 8, 40.65, 109.83 );
			Add( "Barcelona, Spain", 1, 41.39, 2.17 );
			// Negative fractional offsets work the same way: -4.5 puts the entry 4 h 30 min
			// behind.
			Add( "Barquisimeto, Venezuela", -4.5, 10.06, -69.33 );
			Add( "Barranquilla, Colombia", -5, 10.96, -74.8 );
			Add( "Basingstoke, UK", 0, 51.26, -1.08 );
			Add( "Basra, Iraq", 3, 30.5, 47.82 );
			Add( "Bazhong, China", 8, 31.87, 106.75 );
			Add( "Beihai, China", 8, 21.48, 109.11 );
			Add( "Beijing, China", 8, 39.9, 116.39 );
			Add( "Beiliu, China", 8, 22.52, 110.48 );
			Add( "Beirut, Lebanon", 2, 33.89, 35.51 );
			Add( "Belem, Brazil", -3, -1.46, -48.48 );
			Add( "Belfast, UK", 0, 54.6, -5.93 );
			Add( "Belgrade, Serbia", 1, 44.83, 20.46 );
			Add( "Belo Horizonte, Brazil", -3, -19.89, -43.95 );
			Add( "Bengbu, China", 8, 32.91, 117.38 );
			Add( "Benghazi, Libya", 2, 32.12, 20.07 );
			Add( "Benin City, Nigeria", 1, 6.32, 5.61 );
			Add( "Benxi, China", 8, 41.3, 123.77 );
			Add( "Berlin, Germany", 1, 52.51, 13.4 );
			Add( "Bhopal, India", 5.5, 23.26, 77.4 );
			Add( "Bhubaneswar, India", 5.5, 20.27, 85.84 );
			Add( "Bijie, China", 8, 27.3, 105.3 );
			Add( "Bilbao, Spain", 1, 43.26, -2.92 );
			Add( "Birmingham, UK", 0, 52.48, -1.9 );
			Add( "Bishkek, Kyrgyzstan", 6, 42.87, 74.61 );
			Add( "Bogor, Indonesia", 7, -6.6, 106.8 );
			Add( "Bogota, Bolivia", -5, 4.61, -74.08 );
			Add( "Boston, MT, USA", -5, 42.33, -71.08 );
			Add( "Bozhou, China", 8, 33.87, 115.75 );
			Add( "Brasilia, Brazil", -3, -15.78, -47.89 );
			Add( "Bratislava, Slovakia", 1, 48.15, 17.11 );
			Add( "Brazzaville, Congo, The Dem. Rep. of The", 1, -4.27, 15.28 );
			Add( "Bremen, Germany", 1, 53.08, 8.81 );
			Add( "Brisbane, Australia", 10, -27.47, 153.02 );
			Add( "Brussels, Belgium", 1, 50.85, 4.37 );
			Add( "Bucharest, Romania", 2, 44.43, 26.1 );
			Add( "Bucheon, South Korea", 9, 37.5, 126.78 );
			Add( "Budapest, Hungary", 1, 47.49, 19.06 );
			Add( "Buenos Aires, Argentina", -3, -34.6, -58.39 );
			Add( "Bulawayo, Zimbabwe", 2, -20.17, 28.58 );
			Add( "Bursa, Turkey", 2, 40.18, 29.07 );
			Add( "Busan, South Korea", 9, 35.16, 129.06 );
			Add( "Cairo, Egypt", 2, 30.07, 31.25 );
			Add( "Calgary, Canada", -7, 51.04, -114.06 );
			Add( "Cali, Colombia", -5, 3.42, -76.52 );
			Add( "Caloocan, Philippines", 8, 14.65, 120.97 );
			Add( "Cambridge, UK", 0, 52.21, 0.12 );
			Add( "Campinas, Brazil", -3, -22.91, -47.06 );
			Add( "Cape Town, South Africa", 2, -33.92, 18.44 );
			Add( "Caracas, Venezuela", -4.5, 10.49, -66.9 );
			Add( "Cardiff, UK", 0, 51.48, -3.18 );
			Add( "Cartagena, Colombia", -5, 10.4, -75.5 );
			Add( "Casablanca, Morocco", 0, 33.59, -7.61 );
			Add( "Cebu City, Philippines", 8, 10.28, 123.9 );
			Add( "Changchun, China", 8, 43.88, 125.32 );
			Add( "Changde, China", 8, 29.03, 111.68 );
			Add( "Changsha, China", 8, 28.2, 112.97 );
			Add( "Changshu, China", 8, 31.65, 120.73 );
			Add( "Changwon, South Korea", 9, 35.27, 128.66 );
			Add( "Changzhou, China", 8, 31.78, 119.97 );
			Add( "Chaoyang, China", 8, 41.58, 120.43 );
			Add( "Charlotte, NC, USA", -5, 35.22, -80.84 );
			Add( "Chelyabinsk, Russia", 5, 55.15, 61.38 );
			Add( "Chemnitz, Germany", 1, 50.83, 12.91 );
			Add( "Chengdu, China", 8, 30.66, 104.06 );
			Add( "Chennai, China", 5.5, 13.08, 80.26 );
			Add( "Chicago, IL, USA", -6, 41.88, -87.63 );
			Add( "Chittagong, Bangladesh", 6, 22.33, 91.82 );
			Add( "Chongqing, China", 8, 29.54, 106.52 );
			Add( "Cincinnati, OH, USA", -5, 39.13, -84.5 );
			Add( "Christchurch, New Zealand", 12, -43.53, 172.64 );
			Add( "Ciudad Guayana, Venezuela", -4.5, 8.37, -62.64 );
			Add( "Cleveland, OH, USA", -5, 41.48, -81.67 );
			Add( "Coimbatore, India", 5.5, 11, 76.96 );
			Add( "Colombo, Sri Lanka", 5.5, 6.93, 79.84 );
			Add( "Columbus, OH, USA", -5, 39.96, -83 );
			Add( "Conakry, Guinea", 0, 9.54, -13.68 );
			Add( "Copenhagen, Denmark", 1, 55.69, 12.58 );
			Add( "Corby, UK", 0, 52.49, -0.7 );
			Add( "Cordoba, Argentina", -3, -31.42, -64.18 );
			Add( "Curitiba, Brazil", -3, -25.43, -49.28 );
			Add( "Daegu, South Korea", 9, 35.87, 128.6 );
			Add( "Daejeon, South Korea", 9, 36.35, 127.39 );
			Add( "Dakar, Senegal", 0, 14.68, -17.45 );
			Add( "Dallas / Ft Worth, TX, USA", -6, 32.78, -96.8 );
			Add( "Damascus, Syria", 2, 33.51, 36.29 );
			Add( "Dar es Salaam, Kenya", 3, -6.82, 39.27 );
			Add( "Datong, China", 8, 40.08, 113.3 );
			Add( "Davao City, Phillippines", 8, 7.06, 125.61 );
			Add( "Delhi, India", 5.5, 28.65, 77.24 );
			Add( "Dalian, China", 8, 38.92, 121.64 );
			Add( "Denver, CO, USA", -7, 39.73, -104.98 );
			Add( "Detroit, MI, USA", -5, 42.38, -83.08 );
			Add( "Dhaka, Bangladesh", 6, 23.71, 90.41 );
			Add( "Dhanbad, India", 5.5, 23.79, 86.43 );
			Add( "Dnipropetrovsk, Ukraine", 2, 48.45, 34.98 );
			Add( "Doha, Qatar", 3, 25.28, 51.52 );
			Add( "Donetsk, Ukraine", 2, 48, 37.81 );
			Add( "Dongguan, China", 8, 23.02, 113.75 );
			Add( "Dongtai, China", 8, 32.79, 120.52 );
			Add( "Dorchester, UK", 0, 50.71, -2.46 );
			Add( "Douala, Cameroon", 1, 4.05, 9.7 );
			Add( "Dresden, Germany", 1, 51.03, 13.73 );
			Add( "Dubai, UAE", 4, 25.26, 55.3 );
			Add( "Dublin, Ireland", 0, 53.39, -6.34 );
			Add( "Durban, South Africa", 2, -29.86, 31.03 );
			Add( "Durg, India", 5.5, 21.19, 81.28 );
			Add( "Ecatepec City, Mexico", -6, 19.6, -99.05 );
			Add( "Edinburgh, UK", 0, 55.94, -3.2 );
			Add( "Edmonton, Canada", -7, 53.53, -113.5 );
			Add( "Ekaterinburg, Russia", 5, 56.83, 60.58 );
			Add( "Exeter, UK", 0, 50.72, -3.53 );
			Add( "Ezhou, China", 8, 30.4, 114.83 );
			Add( "Faisalabad, Pakistan", 5, 31.25, 73.05 );
			Add( "Faridabad, India", 5.5, 28.38, 77.3 );
			Add( "Fortaleza, Brazil", -3, -3.72, -38.52 );
			Add( "Foshan, China", 8, 23.02, 113.12 );
			Add( "Frankfurt, Germany", 1, 50.11, 8.67 );
			Add( "Freetown, Sierra Leone", 0, 8.48, -13.23 );
			Add( "Fresno, CA, USA", -8, 36.75, -119.77 );
			Add( "Fukuoka, Japan", 9, 33.59, 130.4 );
			Add( "Fuqing, China", 8, 25.72, 119.38 );
			Add( "Fushun, China", 8, 41.87, 123.9 );
			Add( "Fuyang, China", 8, 32.9, 115.82 );
			// These Fuzhou entries differ in their stored text, so each is a separate key. A
			// lookup for "Fuzhou, China" reaches only the entry with exactly that text, at
			// latitude 26.07.
			Add( "Fuzhou, Fujian, China", 8, 26.08, 119.3 );
			Add( "Fuzhou, Jiangxi, China", 8, 27.98, 116.35 );
			Add( "Fuzhou, China", 8, 26.07, 119.3 );
			Add( "Gaozhou, China", 8, 21.92, 110.84 );
			Add( "Gaziantep, Turkey", 2, 37.07, 37.38 );
			Add( "Geneva, Switzerland", 1, 46.2, 6.15 );
			Add( "Ghaziabad, India", 5.5, 28.67, 77.44 );
			Add( "Glasgow, UK", 0, 55.8, -4.26 );
			Add( "Gloucester, UK", 0, 51.87, -2.25 );
			Add( "Goiana, Brazil", -3, -7.56, -35 );
			Add( "Gongzhuling, China", 8, 43.5, 124.82 );
			Add( "Gothenburg, Sweden", 1, 57.7, 11.97 );
			Add( "Goyang, South Korea", 9, 37.65, 126.8 );
			Add( "Grand Rapids, MI, USA", -5, 42.96, -85.66 );
			// The argument list spills onto the next line, but this is still one ordinary Add call
			// with the same four values as the others.
			Add( "Guadalajara, Mexico", -6, 20.67, -103.35
				);
			Add( "Guangzhou, China", 8, 23.11, 113.26 );
			Add( "Guatemala City, Guatemala", -6, 14.63, -90.5 );
			Add( "Guayaquil, Ecuador", -5, -2.18, -79.88 );
			Add( "Guigang, China", 8, 23.1, 109.61 );
			Add( "Guilin, China", 8, 25.26, 110.28 );
			Add( "Guiping, China", 8, 23.4, 110.07 );
			Add( "Guiyang, China", 8, 26.65, 106.63 );
			Add( "Gujranwala, Pakistan", 5, 32.15, 74.18 );
			Add( "Gwangju, South Korea", 9, 35.17, 126.92 );
			Add( "Hamburg, Germany", 1, 53.55, 9.97 );
			Add( "Hai Phong, Vietnam", 7, 20.85, 106.68 );
			Add( "Haicheng, China", 8, 40.88, 122.68 );
			Add( "Handan, China", 8, 36.6, 114.48 );
			Add( "Hangzhou, China", 8, 30.27, 120.16 );
			Add( "Hanoi, Vietnam", 7, 21.03, 105.85 );
			Add( "Howrah, India", 5.5, 22.59, 88.31 );
			Add( "Harare, Zimbabwe", 2, -17.86, 31.03 );
			Add( "Harbin, China", 8, 45.8, 126.54 );
			Add( "Havana, Cuba", -5, 23.13, -82.38 );
			Add( "Hechuan, China", 8, 29.97, 106.28 );
			Add( "Hefei, China", 8, 31.82, 117.23 );
			Add( "Helsinki, Finland", 2, 60.16, 24.96 );
			Add( "Hengyang, China", 8, 26.9, 112.6 );
			Add( "Heze, China", 8, 35.25, 115.45 );
			Add( "Hezhou, China", 8, 24.42, 111.55 );
			Add( "Hiroshima, Japan", 9, 34.4, 132.48 );
			Add( "Ho Chi Minh City, Vietnam", 7, 10.76, 106.66 );
			Add( "Hohhot, China", 8, 40.82, 111.65 );
			Add( "Hong Kong, China", 8, 22.28, 114.17 );
			// -10 is the most negative offset in the table, so with New Zealand's 12 the offsets
			// here span -10 to 12 hours.
			Add( "Honolulu, HI, USA", -10, 21.31, -157.83 );
			Add( "Houston, TX, USA", -6, 29.76, -95.37 );
			Add( "Huainan, China", 8, 32.62, 116.98 );
			Add( "Huludao, China", 8, 40.72, 120.83 );
			Add( "Huzhou, China", 8, 30.87, 120.1 );
			Add( "Hyderabad, India", 5.5, 17.39, 78.5 );
			Add( "Ibadan, Nigeria", 1, 7.4, 3.92 );
			Add( "Incheon, South Korea", 9, 37.48, 126.63 );
			Add( "Indianapolis, IN, USA", -5, 39.77, -86.16 );
			Add( "Indore, India", 5.5, 22.72, 75.86 );
			Add( "Inverness, UK", 0, 57.48, -4.23 );
			Add( "Isfahan, Iran", 3.5, 32.63, 51.65 );
			Add( "Istanbul, Turkey", 2, 41.04, 28.99 );
			Add( "Izmir, Turkey", 2, 38.42, 27.129 );
			Add( "Jacksonville, FL, USA", -5, 30.32, -81.67 );
			Add( "Jaipur, India", 5.5, 26.91, 75.8 );
			Add( "Jakarta, Indonesia", 7, -6.21, 106.84 );
			Add( "Jamshedpur, India", 5.5, 22.81, 86.22 );
			Add( "Jeddah, Saudi Arabia", 3, 21.55, 39.18 );
			Add( "Jilin City, China", 8, 43.87, 126.55 );
			Add( "Jinan, China", 8, 36.67, 116.98 );
			Add( "Jining, China", 8, 35.4, 116.57 );
			Add( "Jizan, Saudi Arabia", 3, 16.88, 42.56 );
			Add( "Jodhpur, India", 5.5, 26.28, 73.02 );
			Add( "Johannesburg, South Africa", 2, -26.2, 28.04 );
			// 4.5 gives a half-hour offset on the positive side, 4 h 30 min ahead.
			Add( "Kabul, Afghanistan", 4.5, 34.53, 69.17 );
			Add( "Kaduna, Nigeria", 1, 10.52, 7.43 );
			Add( "Kampala, Uganda", 3, 0.31, 32.58 );
			Add( "Kano, Nigeria", 1, 12, 8.52 );
			Add( "Kanpur, India", 5.5, 26.46, 80.32 );
			Add( "Kaohsiung, Taiwan", 8, 22.63, 120.26 );
			Add( "Karachi, Pakistan", 5, 24.89, 67.04 );
			Add( "Kharkiv, Ukraine", 2, 49.92, 36.32 );
			Add( "Khartoum, Sudan", 3, 15.59, 32.53 );
			Add( "Kiev, Ukraine", 2, 50.45, 30.52 );
			Add( "Kinshasa, Congo, The Dem. Rep. of The", 1, -4.32, 15.3 );
			Add( "Kolkata, India", 5.5, 22.56, 88.35 );
			Add( "Kuala Lumpur, Malaysia", 8, 3.15, 101.71 );
			Add( "Kunming, China", 8, 25.04, 102.72 );
			Add( "Kuwait City, Kuwait", 3, 29.37, 47.98 );
			Add( "Kyoto, Japan", 9, 35.01, 135.77 );
			Add( "La Paz, Bolivia", -4, -16.5, -68.15 );
			Add( "Lagos, Nigeria", 1, 6.46, 3.4 );
			Add( "Lahore, Pakistan", 5, 31.57, 74.31 );
			// Two Add calls share this line. They still run one after the other, so Lanzhou gets
			// the lower index and Las Vegas the next one.
			Add( "Lanzhou, China", 8, 36.05, 103.8 );			Add( "Las Vegas, NV, USA", -8, 36.16, -115.14 );
			Add( "Leeds, UK", 0, 53.79, -1.55 );
			Add( "Leicester, UK", 0, 52.63, -1.13 );
			Add( "Leon, Mexico", -6, 21.11, -101.68
				);
			Add( "Lima, Peru", -5, -12.09, -77.04 );
			Add( "Linyi, China", 8, 35.05, 118.35 );
			Add( "Lisbon, Portugal", 0, 38.71, -9.19 );
			Add( "Liverpool, UK", 0, 53.41, -2.98 );
			Add( "London, UK", 0, 51.51, -0.13 );
			Add( "Los Angeles, CA, USA", -8, 34.05, -118.25 );
			Add( "Luanda, Angola", 1, -8.81, 13.24 );
			Add( "Lucknow, India", 5.5, 26.85, 80.92 );
			Add( "Ludhiana, India", 5.5, 30.9, 75.86 );
			Add( "Luoyang, China", 8, 34.67, 112.44 );
			Add( "Lusaka, Zambia", 2, -15.42, 28.28 );
			Add( "Maanshan, China", 8, 31.7, 118.5 );
			Add( "Maceio, Brazil", -3, -9.66, -35.74 );
			Add( "Madrid, Spain", 1, 40.41, -3.69 );
			Add( "Madurai, India", 5.5, 9.8, 78.1 );
			Add( "Maiduguri, Nigeria", 1, 11.83, 13.15 );
			Add( "Manaus, Brazil", -4, -3.10, -60.02 );
			Add( "Manama, Bahrain", 3, 26.22, 50.58 );
			Add( "Manchester, UK", 0, 53.48, -2.24 );
			Add( "Manila, Phillipines", 8, 14.6, 120.98 );
			Add( "Maputo, Mozambique", 2, -25.97, 32.57 );
			Add( "Maracaibo, Venezuela", -4.5, 10.65, -71.63 );
			Add( "Marrakech, Morocco", 0, 31.63, -8 );
			Add( "Marseille, France", 1, 43.3, 5.38 );
			Add( "Mashhad, Iran", 3.5, 36.3, 59.6 );
			Add( "Mecca, Saudi Arabia", 3, 21.42, 39.82 );
			Add( "Medan, Indonesia", 7, 3.58, 98.67 );
			Add( "Medellin, Colombia", -5, 6.24, -75.57 );
			Add( "Medina, Saudi Arabia", 3, 24.47, 39.6 );
			Add( "Meerut, India", 5.5, 29, 77.71 );
			Add( "Melbourne, Australia", 10, -37.81, 144.96 );
			Add( "Mexico City, Mexico", -6, 19.43, -99.13 );
			Add( "Miami, FL, USA", -5, 25.77, -80.19 );
			Add( "Milan, Italy", 1, 45.46, 9.19 );
			Add( "Milton Keynes, UK", 0, 52.04, -0.76 );
			Add( "Minsk, Belarus", 3, 53.9, 27.57 );
			Add( "Mogadishu, Somalia", 3, 2.03, 45.35 );
			Add( "Monterrey, Mexico", -6, 25.69, -100.31 );
			Add( "Montevideo, Uruguay", -3, -34.88, -56.18 );
			Add( "Montreal, Canada", -5, 45.5, -73.57 );
			Add( "Moscow, Russia", 3, 55.75, 37.62 );
			Add( "Mosul, Iraq", 3, 36.34, 43.14 );
			Add( "Multan, Pakistan", 5, 30.2, 71.47 );
			Add( "Mumbai, India", 5.5, 18.98, 72.82 );
			Add( "Munich, Germany", 1, 48.15, 11.61 );
			Add( "Nagoya, Japan", 9, 35.18, 136.91 );
			Add( "Nagpur, India", 5.5, 21.07, 79.27 );
			Add( "Nairobi, Kenya", 3, -1.27, 36.82 );
			Add( "Nanchang, China", 8, 28.68, 115.86 );
			Add( "Nanjing, China", 8, 32.06, 118.8 );
			Add( "Nanning, China", 8, 22.82, 108.32 );
			Add( "Nashville, TN, USA", -6, 36.17, -86.78 );
			Add( "Nashik, India", 5.5, 20, 73.79 );
			Add( "Neijiang, China", 8, 29.58, 105.07 );
			Add( "New York City, NY, USA", -5, 40.76, -73.97 );
			Add( "Newcastle, UK", 0, 54.97, -1.61 );
			Add( "Ningbo, China", 8, 29.87, 121.55 );
			Add( "Nizhniy Novgorod, Russia", 3, 56.33, 44 );
			Add( "Northampton, UK", 0, 52.24, -0.9 );
			Add( "Novosibirsk, Russia", 7, 55.02, 82.93 );
			Add( "Oklahoma City, OK, USA", -6, 35.47, -97.52 );
			Add( "Omdurman, Sudan", 3, 15.65, 32.48 );
			Add( "Omsk, Russia", 6, 54.98, 73.37 );
			Add( "Osaka, Japan", 9, 34.69, 135.51 );
			Add( "Oslo, Norway", 1, 59.92, 10.73 );
			Add( "Ottawa, Canada", -5, 45.41, -75.7 );
			Add( "Ouagadougou, Burkina Faso", 0, 12.36, -1.54 );
			Add( "Oxford, UK", 0, 51.75, -1.26 );
			Add( "Palembang, Indonesia", 7, -2.99, 104.76 );
			Add( "Paris, France", 1, 48.84, 2.34 );
			Add( "Patna, India", 5.5, 25.6, 85.14 );
			Add( "Perm, Russia", 5, 58, 56.32 );
			Add( "Perth, Australia", 8, -31.95, 115.86 );
			Add( "Peshawar, India", 5, 34, 71.54 );
			Add( "Philadelphia, PA, USA", -5, 39.95, -75.17 );
			Add( "Phnom Penh, Cambodia", 7, 11.55, 104.92 );
			Add( "Phoenix, AZ, USA", -7, 33.3, -112.03 );
			Add( "Pingdingshan, China", 8, 33.77, 113.19 );
			Add( "Pittsburgh, PA, USA", -5, 40.44, -80 );
			Add( "Podgorica, Montenegro", 1, 42.44, 19.27 );
			Add( "Port au Prince, Haiti", -5, 18.54, -72.33 );
			Add( "Porto Alegre, Brazil", -3, -30.03, -51.22 );
			Add( "Prague, Czech Republic", 1, 50.09, 14.42 );
			Add( "Pretoria, South Africa", 2, -25.75, 28.19 );
			Add( "Pune, India", 5.5, 18.52, 73.86 );
			Add( "Pyongyang, North Korea", 9, 39.03, 125.75 );
			// Two calls on one line again: Qingdao is stored first and Qiqihaer directly after it.
			Add( "Qingdao, China", 8, 36.07, 120.38 );			Add( "Qiqihaer, China", 8, 47.35, 123.92 );
			Add( "Quanzhou, China", 8, 24.92, 118.58 );
			Add( "Quito, Ecuador", -5, -0.23, -78.52 );
			Add( "Rajkot, India", 5.5, 22.3, 70.81 );
			Add( "Raleigh-Durham, NC, USA", -5, 35.88, -78.78 );
			Add( "Ranchi, India", 5.5, 23.35, 85.33 );
			Add( "Rawalpindi, Pakistan", 5, 33.61, 73.05 );
			Add( "Recife, Brazil", -3, -8.07, -34.91 );
			// 64.14 is the highest latitude in the table; the lowest is -43.53 for Christchurch.
			Add( "Reykjavik, Iceland", 0, 64.14, -21.9 );
			Add( "Rio de Janeiro, Brazil", -3, -22.9, -43.19 );
			Add( "Riyadh, Saudi Arabia", 3, 24.64, 46.72 );
			Add( "Rizhao, China", 8, 35.42, 119.43 );
			Add( "Rome, Italy", 1, 41.9, 12.48 );
			Add( "Saint Louis, USA", -6, 38.63, -90.18 );
			Add( "San Antonio, TX, USA", -6, 29.42, -98.49 );
			Add( "Salt Lake City, UT, USA", -7, 40.77, -111.88 );
			Add( "Salvador, Brazil", -3, -12.99, -38.51 );
			Add( "San Antonio, TX, USA", -6, 29.42, -98.5 );
			Add( "San Diego, CA, USA", -8, 32.72, -117.16 );
			Add( "San Francisco, CA, USA", -8, 37.78, -122.42 );
			Add( "San Salvador, El Salvador", -6, 13.69, -89.19 );
			Add( "San Jose, CA, USA", -8, 37.34, -121.89 );
			Add( "Sana'a, Yemen", 3, 15.35, 44.21 );
			Add( "Santiago, Chile", -4, -33.47, -70.64 );
			Add( "Santo Domingo, Dominican Republic", -4, 18.5, -69.98 );
			Add( "Sao Paulo, Brazil", -3, -23.58, -46.61 );
			Add( "Seoul, South Korea", 9, 37.53, 126.97 );
			Add( "Sevilla, Spain", 1, 37.38, -6 );
			Add( "Shanghai, China", 8, 31.24, 121.47 );
			Add( "Shantou, China", 8, 23.36, 116.68 );
			Add( "Shenyang, China", 8, 41.8, 123.4 );
			Add( "Shenzhen, China", 8, 22.54, 114.06 );
			Add( "Shijiazhuang, China", 8, 38.04, 114.5 );
			// A stored name need not contain a comma-separated country part. Here the key is
			// simply the whole string "Singapore".
			Add( "Singapore", 8, 1.3, 103.84 );
			Add( "Skopje, Macedonia", 1, 42, 21.44 );
			Add( "Sofia, Bulgaria", 2, 42.42, 23.2 );
			Add( "Solapur, India", 5.5, 17.68, 75.92 );
			Add( "Srinagar, India", 5.5, 34.09, 74.81 );
			Add( "St Petersburg, Russia", 3, 59.94, 30.32 );
			Add( "Stockholm, Sweden", 1, 59.34, 18.06 );
			Add( "Suining, China", 8, 30.52, 105.57 );
			Add( "Suizhou, China", 8, 31.68, 113.38 );
			Add( "Surabaya, Indonesia", 7, -7.27, 112.74 );
			Add( "Surat, India", 5.5, 21.2, 72.83 );
			Add( "Swindon, UK", 0, 51.56, -1.78 );
			Add( "Suzhou, China", 8, 31.3, 120.59 );
			Add( "Sydney, Australia", 10, -33.86, 151.21 );
			Add( "Taian, China", 8, 36.2, 117.08 );
			Add( "Taichung, Taiwan", 8, 24.15, 120.67 );
			Add( "Taipei, Taiwan", 8, 25.04, 121.51 );
			Add( "Taiyuan, China", 8, 37.87, 112.56 );
			Add( "Tallinn, Estonia", 2, 59.44, 24.75 );
			Add( "Tangshan, China", 8, 39.6, 118.17 );
			Add( "Tashkent, Uzbekistan", 5, 41.27, 69.26 );
			Add( "Tbilisi, Georgia", 4, 41.71, 44.79 );
			Add( "Tehran, Iran", 3.5, 35.7, 51.42 );
			Add( "Tel Aviv, Israel", 2, 32.06, 34.78 );
			Add( "Telford, UK", 0, 52.68, -2.45 );
			// Thane and Tianjin are added by two calls on this line, in that order.
			Add( "Thane, India", 5.5, 19.17, 72.96 );			Add( "Tianjin, China", 8, 39.1, 117.1 );
			Add( "Tianshui, China", 8, 34.58, 105.73 );
			Add( "Tijuana,  Mexico", -8, 32.53, -117.03 );
			Add( "Tokyo, Japan", 9, 35.69, 139.76 );
			Add( "Toronto, Canada", -5, 43.65, -79.38 );
			Add( "Toulouse, France", 1, 43.6, 1.44 );
			Add( "Tripoli, Libya", 2, 32.9, 13.19 );
			Add( "Tunis, Tunisia", 1, 36.8, 10.18 );
			Add( "Ulan Bator, Mongolia", 8, 47.92, 106.92 );
			Add( "Ulsan, South Korea", 9, 35.55, 129.31 );
			Add( "Urumqi, China", 8, 43.8, 87.58 );
			Add( "Vadodara, India", 5.5, 22.3, 73.21 );
			Add( "Valencia, Spain", 1, 39.47, -0.37 );
			Add( "Valencia, Venezuela", -4.5, 10.18, -68 );
			Add( "Vancouver, Canada", -8, 49.24, -123.12 );
			Add( "Varanasi, India", 5.5, 25.28, 82.96 );
			Add( "Vienna, Austria", 1, 48.21, 16.38 );
			Add( "Vilnius, Lithuania", 2, 54.68, 25.28 );
			Add( "Volgograd, Russia", 3, 48.7, 44.51 );
			Add( "Warsaw, Poland", 1, 52.22, 21.03 );
			Add( "Washington, DC, USA", -5, 38.92, -77 );
			Add( "Wellington, New Zealand", 12, -41.29, 174.78 );
			Add( "Weifang, China", 8, 36.72, 119.1 );
			Add( "Wenzhou, China", 8, 28, 120.7 );
			Add( "Wuhan, China", 8, 30.57, 114.28 );
			Add( "Wuxi, China", 8, 31.57, 120.3 );
			Add( "Xiamen, China", 8, 24.48, 118.09 );
			Add( "Xi'an, China", 8, 34.27, 108.88 );
			Add( "Xinyang, China", 8, 32.13, 114.05 );
			Add( "Xuzhou, China", 8, 34.27, 117.17 );
			Add( "Yanbu, Saudi Arabia", 3, 24.08, 38.06 );
			// 6.5 is another half-hour offset, six and a half hours ahead.
			Add( "Yangon, Myanmar", 6.5, 16.78, 96.16 );
			Add( "Yantai, China", 8, 37.4, 121.27 );
			Add( "Yaounde, Cameroon", 1, 3.87, 11.52 );
			Add( "Yerevan, Armenia", 4, 40.18, 44.52 );
			// Yiyang and Zagreb share this line and receive consecutive indexes.
			Add( "Yiyang, China", 8, 28.58, 112.33 );			Add( "Zagreb, Croatia", 1, 45.81, 15.98 );
			Add( "Zapopan, Mexico", -6, 20.72, -103.4 );
			Add( "Zaragoza, Spain", 1, 41.66, -0.88 );
			Add( "Zhanjiang, China", 8, 21.2, 110.4 );
			Add( "Zhengzhou, China", 8, 34.75, 113.62 );
			Add( "Zhongshan, China", 8, 22.51, 113.39 );
			Add( "Zibo, China", 8, 36.81, 118.06 );
			// Last entry. Once the constructor finishes, Count equals the number of Add calls
			// above, and any later Add from a caller appends after this index.
			Add( "Zurich, Switzerland", 1, 47.36, 8.55 );
			#endregion

		}

		/// <summary>
		/// Returns all the city names.
		/// </summary>
		/// <returns>An arrays that contains all the city names.</returns>

		public string[] GetAllCityNames()
		{
			// The array is sized from Count at call time, so an emptied collection yields an empty
			// array rather than null.
			string[] AllNames = new string[Count];

			// i runs from 0 through Count-1, the same bound as i < Count. Each name is read
			// through the integer indexer, which unboxes a copy of the stored struct only to take
			// its Name. The result follows insertion order: the constructor's order first, then
			// any later Adds.
			for ( int i = 0; i <= Count-1; i++ )
				AllNames[i] = this [i].Name;

			// A new array is allocated on each call, so replacing its elements does not rename any
			// stored entry.
			return AllNames;
		}



		/// <summary>
		/// Returns the data for a city. You would normally get a city name by using the GetAllCityNames() 
		/// method and then passing one of these strings to this property.
		/// </summary>
		public CityInformation this[ string Name ]
		{
			// Linear search. For the built-in table, a miss costs a scan of every entry, and the
			// first position whose Name equals the argument wins.
			get
			{
				// Comparison uses string ==, which is ordinal and case-sensitive, with no
				// trimming. A null argument matches only a stored null Name.
				for ( int i = 0; i < Count; i++ )
					if ( this [i].Name == Name )
						return this[i];
				
				// When nothing matches, the getter returns the entry at index 0, which after
				// construction is the first city added. A caller that needs to detect a miss must
				// compare the returned Name with the one it passed. If the list has been emptied
				// through the base class, reading index 0 throws ArgumentOutOfRangeException
				// instead.
				return this[0];
			}
			// Replaces the whole struct at each matching position. Assigning to a field of a value
			// read from this indexer changes only a copy, so a stored city can be updated only
			// through this setter or the integer one.
			set
			{
				// The loop does not stop at the first match, so every entry with that exact name
				// is overwritten. If nothing matches, the assignment is silently dropped. The
				// stored Name becomes value.Name, so a value carrying a different Name renames the
				// matching entries.
				for ( int i = 0; i < Count; i++ )
					if ( this [i].Name == Name )
						this[i] = value;
			}
		}

		/// <summary>
		/// Gets the city data by passing the city index you want instead of the city name. 
		/// </summary>
		public CityInformation this[ int index ]
		{
			// Unboxes the object that Add stored. If some other object type was put into the list
			// through the base class's IList interface, the cast throws InvalidCastException.
			get
			{
				// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the base
				// list.
				return (CityInformation) List[index];
			}
			// Boxes the given struct into an existing slot. The index must already exist, so this
			// setter cannot append.
			set
			{
				// The previous entry at that index is replaced outright, not merged field by
				// field.
				List[index] = value;
			}
		}

		/// <summary>
		/// Method that adds a city to the city list
		/// </summary>
		public void Add( string Name, double TimeZoneOffset, double Latitude, double Longitude )
		{
			// The struct is built locally and the arguments are copied in. No name, offset or
			// coordinate range is validated here.
			CityInformation NewCity = new CityInformation();

			// Whatever string is passed becomes the key that the string indexer later matches
			// exactly, including case, spacing and any region part.
			NewCity.Name = Name;
			NewCity.TimeZoneOffset = TimeZoneOffset;
			NewCity.Latitude = Latitude;
			NewCity.Longitude = Longitude;

			// Appends to the end, so the new entry's index equals the previous Count. Duplicate
			// names are accepted: with duplicates, the string getter returns the earliest one and
			// the string setter writes all of them.
			List.Add( NewCity );
		}


	}
}
