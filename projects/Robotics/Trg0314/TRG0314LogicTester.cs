using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace Trg0314
{
    /// <summary>
    /// Matches incoming positions against a list loaded from file, walking forward through it. Per
    /// position, Marker holds bit flags for the matched coordinates and Stat holds the hit result.
    /// </summary>
    public class TRG0314LogicTester
    {
        public float XTol
        {
            get { return _XTol; }
            set { _XTol = value; }
        }

        /// <summary>
        /// Допуск координаты
        /// </summary>
        public float YTol
        {
            get { return _YTol; }
            set { _YTol = value; }
        }

        /// <summary>
        /// Допуск координаты
        /// </summary>
        public float ZTol
        {
            get { return _ZTol; }
            set { _ZTol = value; }
        }

        /// <summary>
        /// Допуск координаты
        /// </summary>
        public float ATol
        {
            get { return _ATol; }
            set { _ATol = value; }
        }

        /// <summary>
        /// Допуск координаты
        /// </summary>
        public float BTol
        {
            get { return _BTol; }
            set { _BTol = value; }
        }

        /// <summary>
        /// Допуск координаты
        /// </summary>
        public float CTol
        {
            get { return _CTol; }
            set { _CTol = value; }
        }

        /// <summary>
        /// Tolerances start at 0, so IsTolerant demands exact float equality until they are set.
        /// Bounds are inclusive: 100 with a tolerance of 0.5 accepts 99.5 to 100.5.
        /// </summary>
        private float _XTol = 0; 
        private float _YTol = 0; 
        private float _ZTol = 0; 
        private float _ATol = 0; 
        private float _BTol = 0; 
        private float _CTol = 0; 

        public List<CoordPlus> Positions { get; set; }        
        public int[] Marker { get; set; }
        public int[] Stat { get; set; }

        /// <summary>
        /// Загрузить данные о позициях из файла
        /// </summary>
        /// <param name="path"></param>
        public void LoadPositions(string path)
        {
            Positions = LoadFileWithPositions(path);
            if (Positions == null)
                return; // not loaded: LoadedPositions() tells
            // Both arrays are reallocated, dropping all marks and results of the previous list.
            Marker = new int[Positions.Count];
            Stat = new int[Positions.Count];
        }

        /// <summary>
        /// Проверка загружено ли что-нибудь
        /// </summary>
        /// <returns></returns>
        public bool LoadedPositions()
        {
            if (Positions != null)
                return true;
            else return false;
        }
        
        /// <summary>
        /// Загружает координаты из файла с отправленными позициямм
        /// </summary>
        /// <param name="path">Путь до файла</param>
        /// <returns></returns>
        private List<CoordPlus> LoadFileWithPositions(string path)
        {
            // Any exception, including a single number that float.Parse rejects, discards the
            // whole file and returns null.
            try
            {
                List<CoordPlus> cplus = new List<CoordPlus>();
                string buff;
                using (StreamReader sr = new StreamReader(path))
                {
                    while ((buff = sr.ReadLine()) != null)
                    {
                        if (buff.StartsWith("LIN"))
                        {
                            cplus.Add(ParseLineWithCoordinates(buff));
                        }
                    }
                }
                return cplus;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Преобразует строку LANDALIA в структуру, содержащую координаты.
        /// </summary>
        /// <param name="line">Строка, полученная из файла с координатами</param>
        /// <returns>Координаты точки</returns>
        public CoordPlus ParseLineWithCoordinates(string line)
        {
            // Commas become dots before matching so that decimal commas parse under
            // InvariantCulture; fields are split by ';'. Example: "LIN {X 10,5; Y -3; Z 0; A 90; B
            // 0; C 180}" gives X=10.5, Y=-3, C=180.
            var m = Regex.Match(line.Replace(',', '.'), @"LIN {X ([^;]+); Y ([^;]+); Z ([^;]+); A ([^;]+); B ([^;]+); C ([^}]+)}");
            if (m.Groups.Count == 7)
            {
                CoordPlus temp = new CoordPlus();
                temp.X = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                temp.Y = float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                temp.Z = float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
                temp.A = float.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture);
                temp.B = float.Parse(m.Groups[5].Value, CultureInfo.InvariantCulture);
                temp.C = float.Parse(m.Groups[6].Value, CultureInfo.InvariantCulture);
                return temp;
            }
            else
            {
                Trace.WriteLine("Wrong LANDALIA packet format.");
                return null;
            }
        }

        /// <summary>
        /// Проверка его позиции на наличие, если есть - обновляем статус на флаг
        /// </summary>
        /// <param name="position"></param>
        /// <returns>Возвращает значение последнего статуса, если массив попыток равен, то добавляет к этой попытке единицу.</returns>
        public int TestPosition(CoordPlus position)
        {
            // Стата - возвращаемый статус: 1- Попытка номер1 ... 4- успех на попытке номер 4
            // _CurPos - позиция с которой начинается сравнение массива позиций. Тем самым, не происходит сравнения.
            // Каждый из bool-статусов проверяет соотвествие данной координаты

            int Stata = 0;
            // checking for position

            // если тестируемый объект не существует
            if (Marker == null || Marker.Length != this.Positions.Count)
                Marker = new int[Positions.Count];
            // Positions must be loaded first; if it is null these size checks throw. A resize
            // discards the marks gathered so far.
            if (Stat == null || Stat.Length != this.Positions.Count)
                Stat = new int[Positions.Count];

            // Перепроверяем позиции согласно буфера        
            for(int j = _CurPos; j < Math.Min(Positions.Count, _CurPos + _BufferSize); ++j)
            {
                // Вместо этой размазанной портянки раньше сиде длинная одна строчечка с if-ом. Иногда проверка ускоряет сравнение
                bool Xs = false; bool Ys = false; bool Zs = false; bool As = false; bool Bs = false; bool Cs = false;
                
                // Идём далее - если позиция уже удачно срабатывала (здесь складывается побитовой И каждую пришедшую координату.
                // Если позиция подходит, то Marker = 63)
                if((Marker[j] & (1|2|4|8|16|32)) == (1|2|4|8|16|32))
                {
                    // Bits are only ever set in X-to-C order, and a full set returns at once, so
                    // 63 here means j matched in an earlier call and then _CurPos was moved back
                    // (it is public) or Marker was set from outside. Such a j counts as a hit
                    // without the new position being tested.
                    ++Stata;
                    Stat[j] = Stata;
                    // Проверяем, была ли последняя позиция в буфере
                    _CurPos = Math.Min(j+1, Positions.Count);
                    return Stata;
                }
                // Проверяем каждое изменение координаты. При этом побитово прибавляем пришедшию координату к Marker.
                // Анализ прихода та же 1, 2, 4...
                // Если есть не подходящая координата - continue.
                if(IsTolerant(position.X, Positions[j].X, XTol)) { Xs = true; Positions[j].SX++; Marker[j] |= (1); }
                else { continue; }
                // A failed coordinate skips the rest, so Marker keeps a prefix of the six bits,
                // e.g. 7 when X, Y and Z fit but A did not. SY..SC count only calls in which every
                // earlier coordinate also fit.
                if(IsTolerant(position.Y, Positions[j].Y, YTol)) { Ys = true; Positions[j].SY++; Marker[j] |= (2); }
                else { continue; }
                if(IsTolerant(position.Z, Positions[j].Z, ZTol)) { Zs = true; Positions[j].SZ++; Marker[j] |= (4); }
                else { continue; }
                if(IsTolerant(position.A, Positions[j].A, ATol)) { As = true; Positions[j].SA++; Marker[j] |= (8); }
                else { continue; }
                if(IsTolerant(position.B, Positions[j].B, BTol)) { Bs = true; Positions[j].SB++; Marker[j] |= (16); }
                else { continue; }
                if(IsTolerant(position.C, Positions[j].C, CTol)) { Cs = true; Positions[j].SC++; Marker[j] |= (32); }
                else { continue; }

                if (Xs && Ys && Zs && As && Bs && Cs)
                {
                    // Stata goes from 0 to 1 just before returning, so the result is 1 for a hit
                    // and 0 otherwise. Positions before j+1 are never tested again.
                    ++Stata;
                    Stat[j] = Stata;
                    // Проверяем, была ли последняя позиция в буфере
                    _CurPos = Math.Min(j+1, Positions.Count);
                    return Stata;
                }
            }
            // Reached when nothing in [_CurPos, _CurPos+64) matched. After the last position hits,
            // _CurPos equals the count and every call ends here with 0. Example: _CurPos 10 with
            // 100 positions tests 10..73.
            return Stata;
        }

        /// <summary>
        /// Проверка двух велечиин на соответствие в зоне tolerance. 
        /// </summary>
        /// <param name="newCoord">Новая величина</param>
        /// <param name="coord">Эталонная величина</param>
        /// <param name="tol">Зона</param>
        /// <returns>Возвращается строгая проверка новых координат на соответствие эталонным +- tolerance</returns>
        private bool IsTolerant(float newCoord, float coord, float tol)
        {
            // checking for fitting in tolerance zone
            if (newCoord <= coord+tol && newCoord >= coord-tol)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Текуший выбор данных
        /// </summary>
        public int _CurPos = 0; 
        /// <summary>
        /// Размер буфера шаблонов
        /// </summary>
        int _BufferSize = 64;
    }
}
