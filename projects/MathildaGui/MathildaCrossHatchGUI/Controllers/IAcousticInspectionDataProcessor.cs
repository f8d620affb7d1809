using System;
using AcousticInspectionDataTypes;

namespace MathildaCrossHatchGUI.Controllers
{
    /// <summary>
    /// Представляет собой интерфейс к классу, реализующему процессор данных. Принимает данные. Место объявления событий и методов.
    /// </summary>
    public interface IAcousticInspectionDataProcessor : IDisposable
    {
        /// <summary>
        /// Событие. Данные выходят.
        /// </summary>
        event Action<AcousticInspectionData> DataOut;

        /// <summary>
        /// Метод внесения данных в процессор.
        /// </summary>
        void OnDataIn(AcousticInspectionData acousticInspectionData);

        /// <summary>
        /// Метод внесения векторов данных в процессор.
        /// </summary>
        void OnVectorIn(A1560APICOM.AcquisitionData d);
    }
}
