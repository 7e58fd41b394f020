/*
 * Holds one scan cycle's barcode results as an observable model whose property setters raise
 * change notification only when the value really changes. Each barcode has an expected and an
 * actual length, and a read-only result property compares them; changing either length also raises
 * that result's notification. ValidationResultWithoutMesString checks the barcodes of the cameras
 * a ProjectConfigModel enables, and ValidationResultString also requires a MES result of "OK".
 * CountTimeCost measures the time since CreateTime. The static IsLastModule compares a result with
 * a snapshot of the previous call's result, shared by all instances.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Mapster;
using System;
using System.Text.Json.Serialization;

namespace Prirelin.Wpf.Barcodes.Models
{
    /// <summary>
    /// 项目结果
    /// </summary>
    public class ProjectResultModel : ObservableObject
    {
        /// <summary>
        /// 序号
        /// </summary>
        private int _index;

        /// <summary>
        /// 入站时间
        /// </summary>
        private DateTime? _createTime;

        /// <summary>
        /// Text form of the creation time, set once in the constructor; assigning CreateTime later
        /// does not update it.
        /// </summary>
        private string? _createdTime;
        private string? _barcode1;
        private string? _barcode2;
        private string? _barcode3;
        /// <summary>
        /// Backs SecurityBarcode; no property exposes it under a Barcode4 name.
        /// </summary>
        private string? _barcode4;
        private int _barcode1Length;
        private int _barcode1ActLength;

        private int _barcode2Length;
        private int _barcode2ActLength;
        private int _barcode3Length;
        private int _barcode3ActLength;
        private int _securityBarcodeLength;
        private int _securityBarcodeActLength;

        private string? _mesResp;
        private string? _mesResult;//MES验证结果  OK NG
        private string? _result;//最终结果
        /// <summary>
        /// Snapshot of the model last passed to IsLastModule; because it is static, every instance
        /// and caller in the process shares it, and it stays null until the first call.
        /// </summary>
        private static ProjectResultModel? _lastModel;
        private string? _remark;//条码重复信息
        /// <summary>
        /// Milliseconds measured by CountTimeCost; stays 0 until that method runs or TimeCost is
        /// set directly.
        /// </summary>
        private int _timeCost;//相差时间

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectResultModel"/> class.
        /// </summary>
        public ProjectResultModel()
        {
            // Starts idle with MES marked NG, so ValidationResultString reports failure until
            // MesResult is set to exactly "OK".
            Result = "空闲";
            MesResult = "NG";
            _createTime = DateTime.Now;
            // Formats the same instant with a 24-hour clock, so 3:05:09 pm gives 15:05:09 after
            // the date; the DateTime.Now fallback cannot fire here because _createTime was just
            // assigned.
            _createdTime = (_createTime ?? DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss");

        }

        /// <summary>
        /// 序号
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                if (_index == value)
                {
                    return;
                }
                _index = value;
                OnPropertyChanged(nameof(Index));
            }
        }

        /// <summary>
        /// 入站时间
        /// </summary>
        public DateTime? CreateTime
        {
            get { return _createTime; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null versus a value as
                // different, so clearing an already null time raises no notification.
                if (Nullable.Equals(_createTime, value))
                {
                    return;
                }
                _createTime = value;
                OnPropertyChanged(nameof(CreateTime));
            }
        }

        public string? CreatedTime
        {
            get { return _createdTime; }
            set
            {
                // Ordinal comparison, as in every string setter here: a change in letter case
                // alone counts as a change and raises notification.
                if (string.Equals(_createdTime, value, StringComparison.Ordinal))
                {
                    return;
                }
                _createdTime = value;
                OnPropertyChanged(nameof(CreatedTime));
            }
        }


        /// <summary>
        /// 项目名称
        /// </summary>
        public string? ProjectName
        {
            get { return _projectName; }
            set
            {
                if (string.Equals(_projectName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _projectName = value;
                OnPropertyChanged(nameof(ProjectName));
            }
        }
        private string? _projectName;


        /// <summary>
        /// 工段
        /// </summary>
        public string? Wks
        {
            get { return _wks; }
            set
            {
                if (string.Equals(_wks, value, StringComparison.Ordinal))
                {
                    return;
                }
                _wks = value;
                OnPropertyChanged(nameof(Wks));
            }
        }
        private string? _wks;



        /// <summary>
        /// 一维码1
        /// </summary>
        public string? Barcode1
        {
            get
            {
                return _barcode1;
            }
            set
            {
                if (string.Equals(_barcode1, value, StringComparison.Ordinal))
                {
                    return;
                }
                _barcode1 = value;
                OnPropertyChanged(nameof(Barcode1));
            }
        }


        /// <summary>
        /// 一维码2
        /// </summary>
        public string? Barcode2
        {
            get { return _barcode2; }
            set
            {
                if (string.Equals(_barcode2, value, StringComparison.Ordinal))
                {
                    return;
                }
                _barcode2 = value;
                OnPropertyChanged(nameof(Barcode2));
            }
        }


        /// <summary>
        /// 一维码3
        /// </summary>
        public string? Barcode3
        {
            get { return _barcode3; }
            set
            {
                if (string.Equals(_barcode3, value, StringComparison.Ordinal))
                {
                    return;
                }
                _barcode3 = value;
                OnPropertyChanged(nameof(Barcode3));
            }
        }

        /// <summary>
        /// 一维码4
        /// </summary>
        public string? SecurityBarcode
        {
            get { return _barcode4; }
            set
            {
                if (string.Equals(_barcode4, value, StringComparison.Ordinal))
                {
                    return;
                }
                _barcode4 = value;
                OnPropertyChanged(nameof(SecurityBarcode));
            }
        }




        /// <summary>
        ///  一维码1长度
        /// </summary>
        public int Barcode1Length
        {
            get { return _barcode1Length; }
            set
            {
                if (_barcode1Length == value)
                {
                    return;
                }
                _barcode1Length = value;
                // The derived Barcode1LengthResult has no setter of its own, so both length
                // setters must raise its notification or bound views would show a stale result.
                OnPropertyChanged(nameof(Barcode1LengthResult));
                OnPropertyChanged(nameof(Barcode1Length));
            }
        }


        /// <summary>
        ///  实际一维码1长度
        /// </summary>
        public int Barcode1ActLength
        {
            get { return _barcode1ActLength; }
            set
            {
                if (_barcode1ActLength == value)
                {
                    return;
                }
                _barcode1ActLength = value;
                // Example of the length rule: expected 12 and actual 12 gives true, actual 11
                // gives false, expected 0 gives true whatever the actual length, and a negative
                // expected length gives false.
                OnPropertyChanged(nameof(Barcode1LengthResult));
                OnPropertyChanged(nameof(Barcode1ActLength));
            }
        }

        /// <summary>
        /// 一维码1长度结果
        /// </summary>
        public bool Barcode1LengthResult => Barcode1Length == 0 || (Barcode1Length > 0 && Barcode1ActLength == Barcode1Length);


        /// <summary>
        ///  一维码2长度
        /// </summary>
        public int Barcode2Length
        {
            get { return _barcode2Length; }
            set
            {
                if (_barcode2Length == value)
                {
                    return;
                }
                _barcode2Length = value;
                // Same length rule and notification order as barcode 1, applied to barcode 2.
                OnPropertyChanged(nameof(Barcode2LengthResult));
                OnPropertyChanged(nameof(Barcode2Length));
            }
        }


        /// <summary>
        ///  实际一维码2长度
        /// </summary>
        public int Barcode2ActLength
        {
            get { return _barcode2ActLength; }
            set
            {
                if (_barcode2ActLength == value)
                {
                    return;
                }
                _barcode2ActLength = value;
                OnPropertyChanged(nameof(Barcode2LengthResult));
                OnPropertyChanged(nameof(Barcode2ActLength));
            }
        }

        /// <summary>
        ///  一维码2长度结果
        /// </summary>
        public bool Barcode2LengthResult => Barcode2Length == 0 || (Barcode2Length > 0 && Barcode2ActLength == Barcode2Length);


        /// <summary>
        ///  一维码3长度
        /// </summary>
        public int Barcode3Length
        {
            get { return _barcode3Length; }
            set
            {
                if (_barcode3Length == value)
                {
                    return;
                }
                _barcode3Length = value;
                // Same length rule and notification order as barcode 1, applied to barcode 3.
                OnPropertyChanged(nameof(Barcode3LengthResult));
                OnPropertyChanged(nameof(Barcode3Length));
            }
        }


        /// <summary>
        ///  实际一维码3长度
        /// </summary>
        public int Barcode3ActLength
        {
            get { return _barcode3ActLength; }
            set
            {
                if (_barcode3ActLength == value)
                {
                    return;
                }
                _barcode3ActLength = value;
                OnPropertyChanged(nameof(Barcode3LengthResult));
                OnPropertyChanged(nameof(Barcode3ActLength));
            }
        }

        /// <summary>
        ///  一维码3长度结果
        /// </summary>
        public bool Barcode3LengthResult => Barcode3Length == 0 || (Barcode3Length > 0 && Barcode3ActLength == Barcode3Length);


        /// <summary>
        ///  一维码4长度
        /// </summary>
        public int SecurityBarcodeLength
        {
            get { return _securityBarcodeLength; }
            set
            {
                if (_securityBarcodeLength == value)
                {
                    return;
                }
                _securityBarcodeLength = value;
                // The security barcode uses the same rule, so an expected length of 0 disables its
                // length check.
                OnPropertyChanged(nameof(SecurityBarcodeLengthResult));
                OnPropertyChanged(nameof(SecurityBarcodeLength));
            }
        }


        /// <summary>
        ///  实际一维码4长度
        /// </summary>
        public int SecurityBarcodeActLength
        {
            get { return _securityBarcodeActLength; }
            set
            {
                if (_securityBarcodeActLength == value)
                {
                    return;
                }
                _securityBarcodeActLength = value;
                OnPropertyChanged(nameof(SecurityBarcodeLengthResult));
                OnPropertyChanged(nameof(SecurityBarcodeActLength));
            }
        }

        /// <summary>
        ///  一维码4长度结果
        /// </summary>
        public bool SecurityBarcodeLengthResult => SecurityBarcodeLength == 0 || (SecurityBarcodeLength > 0 && SecurityBarcodeActLength == SecurityBarcodeLength);

        /// <summary>
        /// MES返回信息
        /// </summary>
        public string? MesResp
        {
            get { return _mesResp; }
            set
            {
                if (string.Equals(_mesResp, value, StringComparison.Ordinal))
                {
                    return;
                }
                _mesResp = value;
                OnPropertyChanged(nameof(MesResp));
            }
        }


        /// <summary>
        /// MES状态
        /// </summary>
        public string? MesResult
        {
            get { return _mesResult; }
            set
            {
                if (string.Equals(_mesResult, value, StringComparison.Ordinal))
                {
                    return;
                }
                _mesResult = value;
                OnPropertyChanged(nameof(MesResult));
            }
        }



        /// <summary>
        /// 备注
        /// </summary>
        public string? Remark
        {
            get { return _remark; }
            set
            {
                if (string.Equals(_remark, value, StringComparison.Ordinal))
                {
                    return;
                }
                _remark = value;
                OnPropertyChanged(nameof(Remark));
            }
        }

        /// <summary>
        /// 最终状态
        /// </summary>
        public string? Result
        {
            get { return _result; }
            set
            {
                if (string.Equals(_result, value, StringComparison.Ordinal))
                {
                    return;
                }
                _result = value;
                OnPropertyChanged(nameof(Result));
            }
        }


        public int TimeCost
        {
            get { return _timeCost; }
            set
            {
                if (_timeCost == value)
                {
                    return;
                }
                _timeCost = value;
                OnPropertyChanged(nameof(TimeCost));
            }
        }

        /// <summary>
        /// 设置时间差
        /// </summary>
        public int CountTimeCost()
        {
            // Taken once so that TimeCost and the return value come from the same instant.
            var now = DateTime.Now;
            //两个相减
            TimeSpan timeSpan = (TimeSpan)(now - CreateTime);
            // Subtracting a nullable DateTime yields a nullable TimeSpan, and the cast above
            // throws InvalidOperationException if CreateTime was set to null. Example: created
            // 10:00:00.000, called 10:00:01.250 gives 1250; fractional milliseconds are truncated
            // by the int cast.
            TimeCost = (int)timeSpan.TotalMilliseconds;
            return TimeCost;
        }

        /// <summary>
        /// Returns "合格" only when MesResult is exactly "OK", compared case-sensitively, and the
        /// barcode checks also pass; any other MES value, including the constructor's default "NG",
        /// gives "失败".
        /// </summary>
        public string ValidationResultString(ProjectConfigModel project)
        {
            string result = "失败";
            // The && chain short-circuits, so the barcode checks run only after the MES result has
            // matched.
            if (!string.IsNullOrEmpty(MesResult)
                && MesResult == "OK"
                && ValidationResultWithoutMesString(project) == "合格")
            {
                result = "合格";
            }
            return result;
        }

        /// <summary>
        /// Checks run in a fixed order: Barcode1 always, then cameras 2 and 3 and the security
        /// camera, each only when its Enabled flag is true. A barcode fails when it is empty or
        /// breaks its length rule.
        /// </summary>
        public string ValidationResultWithoutMesString(ProjectConfigModel project)
        {
            var isOK = true;
            try
            {
                // Barcode1 must be non-empty and pass its length rule whatever the configuration
                // says.
                if (string.IsNullOrEmpty(Barcode1) || !Barcode1LengthResult)
                {
                    isOK = false;
                    // The throw jumps past the remaining checks to the catch; isOK is already
                    // false, so the method returns "失败".
                    throw new Exception("校验失败");
                }
                // Comparing with true makes a null or false flag skip this camera's check
                // entirely.
                if (project.Scanner2Enabled == true)
                {
                    if (string.IsNullOrEmpty(Barcode2) || !Barcode2LengthResult)
                    {
                        isOK = false;
                        throw new Exception("校验失败");
                    }
                }
                if (project.Scanner3Enabled == true)
                {
                    if (string.IsNullOrEmpty(Barcode3) || !Barcode3LengthResult)
                    {
                        isOK = false;
                        throw new Exception("校验失败");
                    }
                }
                if (project.Scanner4Enabled == true)
                {
                    if (string.IsNullOrEmpty(SecurityBarcode) || !SecurityBarcodeLengthResult)
                    {
                        isOK = false;
                        throw new Exception("校验失败");

                    }
                }
            }
            catch (Exception)
            {

            }
            // The empty catch swallows the exception that ends a failed check, so the caller gets
            // the outcome only through the returned string.
            return isOK ? "合格" : "失败";
        }

        /// <summary>
        /// 是否是同一模组
        /// </summary>
        /// <returns></returns>
        public static bool IsLastModule(ProjectResultModel model, ProjectConfigModel project)
        {
            // Starts true, and any mismatch clears it; all enabled comparisons still run, and none
            // of them returns early.
            var ret = true;
            if (_lastModel == null)
            {
                // On the first call there is nothing to compare with, so the method only records a
                // copy and reports a different module.
                _lastModel = model.Adapt<ProjectResultModel>();
                return false;
            }
            // String != compares values ordinally, and two null barcodes count as equal.
            if (model.Barcode1 != _lastModel.Barcode1)
            {
                ret = false;
            }

            // Disabled cameras are ignored, so a changed Barcode2 with camera 2 off still counts
            // as the same module.
            if (project.Scanner2Enabled && model.Barcode2 != _lastModel.Barcode2)
            {
                ret = false;
            }

            if (project.Scanner3Enabled && model.Barcode3 != _lastModel.Barcode3)
            {
                ret = false;
            }
            if (project.Scanner4Enabled && model.SecurityBarcode != _lastModel.SecurityBarcode)
            {
                ret = false;
            }
            // The snapshot is replaced on every call, match or not, so each call compares with the
            // one just before it. Mapster's Adapt builds a new instance, so later edits to model
            // leave the snapshot unchanged. Example: successive calls with Barcode1 "A", "A", "B"
            // return false, true, false.
            _lastModel = model.Adapt<ProjectResultModel>();
            return ret;
        }
    }
}
