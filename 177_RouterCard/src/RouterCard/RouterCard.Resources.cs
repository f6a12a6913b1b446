/*
 * Lists device codes: Code0 through Code13 take the implicit values 0 to 13, and the rest carry
 * explicit values with gaps between them.
 */
namespace RouterCard {
    internal enum DeviceCode {
        Code0,
        Code1,
        Code2,
        Code3,
        Code4,
        Code5,
        Code6,
        Code7,
        Code8,
        Code9,
        Code10,
        Code11,
        Code12,
        Code13,
        Code20 = 20,
        Code30 = 30,
        Code95 = 95,
        Code110 = 110,
        Code189 = 189,
        Code190 = 190,
        Code510 = 510,
        Code830 = 830,
    }
}
