using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonUtilities;
using SRCReaderWriter.Reader.SRCFillers;

namespace SRCReaderWriter.Reader
{
	/// <summary>
	/// Class for reading src robot description files.
	/// </summary>
	public class SrcReader
	{
		#region [Properties]

		// (1) Отслеживаемые / реализуемые свойства

		/// <summary>
		/// Контейнер, содержащий данные из открытого SRC-файла
		/// </summary>
		private SRCFileContainer _SRCContainer;

		/// <summary>
		/// Контейнер, содержащий данные из открытого SRC-файла
		/// </summary>
		public SRCFileContainer SRCContainer
		{
			get { return _SRCContainer; }
		}

		/// <summary>
		/// This property indicates whether we should return the actual raster readed from src-file
		/// or the meander raster, that could be seen for each line.
		/// 
		/// Typically src-file contains the raster for one block on each line. Letter blocks are returned as 
		/// single line of double width – contains all the points for this block. The letter blocks are 
		/// actually some meander lines (to reduce the robot displacement and increase the job 
		/// speed). If we have to view the contents of the begin of the block, we have to click the 
		/// middle of the last line in this block. Odd blocks begin at their left edge, 
		/// even blocks begin at their right edge.
		/// 
		/// This property allows to re-organize the readed source meander raster into the convinient one.
		/// The value is applied when the src-file is assigned.
		/// </summary>
		public bool IsRawRasterMeander
		{
			get { return _IsRawRasterMeander; }
			set { _IsRawRasterMeander = value; }
		}
		private bool _IsRawRasterMeander = true;

		#endregion

		#region [Constructors]

		/// <summary>
		/// Default constructor
		/// </summary>
		public SrcReader()
		{

		}

		/// <summary>
		/// Creates and assigns given opened src-file to be read
		/// </summary>
		/// <param name="srcFileStream"></param>
		public SrcReader(Stream srcFileStream)
		{
			AssignSRCFile(srcFileStream);
		}

		/// <summary>
		/// Opens src-file and assigns it to be read
		/// </summary>
		/// <param name="fileName"></param>
		public SrcReader(string fileName)
		{
			AssignSRCFile(fileName);
		}

		#endregion

		#region [Public Methods]

		/// <summary>
		/// Opens src-file and assigns it to be read
		/// </summary>
		/// <param name="fileName"></param>
		public void AssignSRCFile(string fileName)
		{
			// The stream opened here is closed when reading finishes, because FillContainer
			// disposes its StreamReader.
			AssignSRCFile(File.OpenRead(fileName));
		}

		/// <summary>
		/// Assigns the stream (that has already been opened and sees that src-file) to be read
		/// </summary>
		/// <param name="srcFileStream"></param>
		public void AssignSRCFile(Stream srcFileStream)
		{
			// Each call builds a fresh container from a fresh helper. IsRawRasterMeander is read
			// only here, so changing it later has no effect on a file already assigned.
			this._SRCContainer = new ReaderHelper().FillContainer(srcFileStream, IsRawRasterMeander);
		}

		/// <summary>
		/// Returns readed raster of the robot points.
		/// Rows are represented in organization: [rows,columns].
		/// Rows are enumerated from bottom to top, columns are enumerated from left to right.
		/// 
		/// To obtain the organization of read raster to be meandered, consider using 'IsRawRasterMeander' == false
		/// </summary>
		/// <returns></returns>
		public List<List<OrientedPoint>> ReadRasterList()
		{
			// The container stays null until a file is assigned, for example after the default
			// constructor.
			if (_SRCContainer != null)
				return _SRCContainer.OrientedPoints;

			return null;
		}

		/// <summary>
		/// Returns readed raster of the robot points.
		/// Rows are represented in organization: [rows,columns].
		/// Rows are enumerated from bottom to top, columns are enumerated from left to right.
		/// 
		/// To obtain the organization of read raster to be meandered, consider using 'IsRawRasterMeander' == false
		/// </summary>
		/// <returns></returns>
		public OrientedPoint[,] ReadRaster()
		{
			// With no file assigned, the null list becomes a 0x0 array.
			var rasterLists = ReadRasterList();
			return ConvertToRaster(rasterLists);
		}

		/// <summary>
		/// Converts from List<List<OrientedPoint>> to OrientedPoint[,]
		/// </summary>
		/// <param name="rasterIn"></param>
		/// <returns></returns>
		private OrientedPoint[,] ConvertToRaster(List<List<OrientedPoint>> rasterIn)
		{
			if (rasterIn == null || rasterIn.Count == 0)
				return new OrientedPoint[0, 0];
			// We'll also need the minimum number of points for each row in raster
			var minColumns = rasterIn.Min(line => (line == null) ? 0 : line.Count);
			// We need maximum amount of lines to coerce the rectangle raster
			var maxColumns = rasterIn.Max(line => (line == null) ? 0 : line.Count);

			// The minimum can never exceed the maximum, so the width is always the shortest row.
			// For example, rows of 5, 3 and 4 points give 3 columns, and the extra points are
			// dropped. A single null row gives 0 columns.
			var columns = Math.Min(minColumns, maxColumns);
			var rows = rasterIn.Count;

			var outputRaster = new OrientedPoint[rows, columns];
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < columns; j++)
				{
					// j stays below the shortest row length, so every row has this index.
					outputRaster[i, j] = rasterIn[i][j];
				}
			}

			return outputRaster;
		}

		#endregion

		#region [Nested Classes]

		/// <summary>
		/// Класс описывает экземпляр функционала чтения данных из источников строк файлов
		/// </summary>
		class ReaderHelper
		{
			#region [Properties]

			/// <summary>
			/// Коллекция "чтецов", которые читают исходные строки SRC-файла
			/// </summary>
			private List<SRCFiller> SRCFillers;

			#endregion

			#region [Constructors]

			/// <summary>
			/// Default constructor
			/// </summary>
			public ReaderHelper()
			{
				// Заполняем список "чтецов"
				SRCFillers = new List<SRCFiller>();
				// Order is priority. Each line goes to the first filler that accepts it and no
				// other, so frame PTP/LIN lines are tried before joints PTP/LIN lines.
				SRCFillers.Add(new SRCFiller_NewPointsLine());
				SRCFillers.Add(new SRCFiller_FramePoint_LIN());
				SRCFillers.Add(new SRCFiller_FramePoint_PTP());
				SRCFillers.Add(new SRCFiller_JointsPoint_PTP());
				SRCFillers.Add(new SRCFiller_JointsPoint_LIN());
				SRCFillers.Add(new SRCFiller_ProgramName());
				SRCFillers.Add(new SRCFiller_Advance());
				SRCFillers.Add(new SRCFiller_Velocity());
				SRCFillers.Add(new SRCFiller_Base());
				SRCFillers.Add(new SRCFiller_Tool());
			}

			#endregion

			#region [Public Methods]

			/// <summary>
			/// Наполняет контейнер
			/// </summary>
			/// <param name="srcFileStream"></param>
			public SRCFileContainer FillContainer(Stream srcFileStream, bool isRawRasterMeander)
			{
				// Создаем контейнер, который будем заполнять
				var SRCContainer = new SRCFileContainer();

				#region [Link SRC-container with its readers]

				foreach (var reader in SRCFillers)
				{
					// All fillers write into the same container, so each line's result lands in
					// one shared object.
					reader.SRCContainer = SRCContainer;
				}

				#endregion

				#region [Read lines]

				// Disposing the reader also closes the caller's stream, so the stream cannot be
				// reused after assignment.
				using (StreamReader srcFileReader = new StreamReader(srcFileStream))
				{
					// Проходим по строкам, которые есть в файле
					while (srcFileReader.EndOfStream == false)
					{
						// Lines that no filler accepts are silently skipped.
						var readString = srcFileReader.ReadLine();

						foreach (var reader in SRCFillers)
						{
							if (reader.TryParseStringIntoContainer(readString))
							{
								break;
							}
						}
					}

					#region [For raw rasters only]

					// The next fragment re-organizes the raw raster into the meanering read raster.

					// The odd rows have to be reversed to have the meander-like raster.

					if (isRawRasterMeander)
					{
						// This runs only after every line is read. It reverses rows 1, 3, 5… in
						// place, so with 4 rows, rows 1 and 3 are flipped. It also runs before the
						// container is returned, so the cached OrientedPoints copy sees the
						// reordered rows.
						for (int i = 1; i < SRCContainer.FramesRaster.Count; i += 2)
						{
							SRCContainer.FramesRaster[i].Reverse();
						}
					}

					#endregion
				}

				#endregion

				return SRCContainer;
			}

			#endregion

		}

		#endregion
	}
}
