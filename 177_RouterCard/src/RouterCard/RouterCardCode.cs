/*
 * Code0 through Code13 take the sequential values 0 to 13, and each later member has an explicit
 * value equal to the number in its name.
 */
namespace RouterCard
{
    internal enum RouterCardCode
    {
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
        Code830 = 830
    }
}
