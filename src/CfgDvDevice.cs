using System.Collections;

namespace OptionManagement
{
    /// <summary>
    /// 機材設定(Device/DeviceList/Device[@name])
    /// </summary>
    public class CfgDvDevice : CfgElementBase
    {
        /// <summary>要素(ElementList/Element)のtype属性から、その要素の設定への表</summary>
        public Hashtable hstElementList = new Hashtable();
    }
}
