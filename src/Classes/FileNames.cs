/*
 * Holds nine strings in one object, one for each printer series key such as Cl4nx or S8486nx_LH.
 * The constructor sets them, and each property reads or writes its backing field.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using AIOTV2.Classes.Constants;

namespace AIOTV2.Classes
{
    public class FileNames
    {
        /// <summary>
        /// Each argument goes to the field of the same name. The last two are assigned through
        /// their properties, which has the same effect.
        /// </summary>
        public FileNames(string cl4nx, string cl6nx, string cl4nxj, string cl6nxj, string fX3LX_Ln, string cl4nxPlus, string pw4nx, string s84_86nx_LH, string s84_86nx_RH)
        {
            this.cl4nx = cl4nx;
            this.cl6nx = cl6nx;
            this.cl4nxj = cl4nxj;
            this.cl6nxj = cl6nxj;
            this.fX3LX_Ln = fX3LX_Ln;
            this.cl4nxPlus = cl4nxPlus;
            this.pw4nx = pw4nx;
            S8486nx_LH = s84_86nx_LH;
            S8486nx_RH = s84_86nx_RH;
        }

        /// <summary>
        /// Backing fields for the properties below, with nothing added on read or write.
        /// </summary>
        string cl6nx;
        string cl4nx;
        string cl4nxj;
        string cl6nxj;
        string fX3LX_Ln;
        string cl4nxPlus;
        string pw4nx;
        string s8486nx_LH;
        string s8486nx_RH;
        public string Cl4nx { get => cl4nx; set => cl4nx = value; }
        public string Cl4nxPlus { get => cl4nxPlus; set => cl4nxPlus = value; }
        public string Cl6nx { get => cl6nx; set => cl6nx = value; }
        public string Cl6nxj { get => cl6nxj; set => cl6nxj = value; }
        public string Cl4nxj { get => cl4nxj; set => cl4nxj = value; }
        public string FX3LX_Ln { get => fX3LX_Ln; set => fX3LX_Ln = value; }
        public string Pw4nx { get => pw4nx; set => pw4nx = value; }
        public string S8486nx_LH { get => s8486nx_LH; set => s8486nx_LH = value; }
        public string S8486nx_RH { get => s8486nx_RH; set => s8486nx_RH = value; }
    }

}
