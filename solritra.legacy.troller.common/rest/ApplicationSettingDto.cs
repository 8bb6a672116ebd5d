/*
 * Carries one named application setting, its value and a flag marking that value as encrypted;
 * XmlSerializer writes it under applicationSetting, and the public parameterless constructor lets
 * it create instances.
 */
using System.Xml.Serialization;
using System;
namespace solritra.legacy.troller.common.rest
{
    [XmlRoot("applicationSetting")]
    public class ApplicationSettingDto : BaseDto
    {
       
        private string _name;
        private string _value;
        private bool _encrypted;
        
        public ApplicationSettingDto()
        {

        }

        public String name
        {
            get { return _name; }
            set { _name = value; }
        }

        public String value
        {
            get { return _value; }
            set { _value = value; }
        }

        public bool encrypted
        {
            get { return _encrypted; }
            set { _encrypted = value; }
        }

    }
}
